/*
 * Finds a script by a linear scan that compares each asset's name exactly, so the first match
 * wins. A missing name logs an error and returns null, so callers must check for null.
 */
using System.Collections.Generic;
using UnityEngine;

// All portrait dialog scripts, found by their asset name.
[CreateAssetMenu(fileName = "DialogScriptDatabase", menuName = "Dialog/Dialog Script Database", order = 2)]
public class Data_DialogScriptDatabase : ScriptableObject
{
    [SerializeField]
    private List<Data_DialogScript> _scripts = new List<Data_DialogScript>();

    public Data_DialogScript GetDialogByString(string _scriptName)
    {
        for (int i = 0; i < _scripts.Count; i++)
        {
            // Null slots in the list are skipped rather than failing.
            if (_scripts[i] != null && _scripts[i].name == _scriptName)
            {
                return _scripts[i];
            }
        }

        Debug.LogError("No dialog script named " + _scriptName);
        return null;
    }
}
