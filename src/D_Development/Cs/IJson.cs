using System;
using UnityEngine;

// Marks the types that SaveManager_Main keeps as JSON text.
public interface IJson
{
}

public static class IJsonExtensions
{
    public static object Convert(object value, Type type)
    {
        string json = value as string;
        if (json == null)
        {
            return value;
        }

        return JsonUtility.FromJson(json, type);
    }
}
