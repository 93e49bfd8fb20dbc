// Stand-in for FMODUnity.EventRefAttribute and FMODUnity.BankRefAttribute (FMOD for Unity): mark string fields that
// hold an event path or a bank name, for the editor's picker. No behaviour.
using System;

namespace FMODUnity
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class BankRefAttribute : Attribute
    {
    }
}
