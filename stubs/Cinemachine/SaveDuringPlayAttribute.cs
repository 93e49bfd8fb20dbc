// Stand-in for Cinemachine.SaveDuringPlayAttribute (Cinemachine): editor-only marker, no behaviour.
using System;

namespace Cinemachine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SaveDuringPlayAttribute : Attribute
    {
    }
}
