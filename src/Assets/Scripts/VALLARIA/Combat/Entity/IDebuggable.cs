/*
 * Contract for exposing named properties that can be read, set one by one, or updated together
 * from a Hashtable.
 */
using System.Collections;

public interface IDebuggable
{
    string DebugDataKey { get; }
    string[] DebugHashKeys { get; }
    string[] DebugProperties { get; }

    object GetPropertyValue(string _name, string _nestedName = null);
    void SetPropertyValue(string _name, object _value);
    void UpdatePropertyValues(Hashtable _data);
}
