/*
 * Extension that turns a string into enum T only when the string names a defined member of T,
 * returning false and default(T) otherwise.
 */
using UnityEngine;
using System;
using System.ComponentModel;

public static class EnumExtensions
{
    public static bool TryParse<T>(this Enum theEnum, string valueToParse, out T returnValue)
    {
        returnValue = default(T);

        // IsDefined with a string matches member names exactly, so a name in the wrong case or a
        // numeric string returns false here.
        if (Enum.IsDefined(typeof(T), valueToParse))
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            returnValue = (T)converter.ConvertFromString(valueToParse);
            return true;
        }

        return false;
    }
}
