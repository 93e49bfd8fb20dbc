/*
 * Keeps a static list of "moments", string keys built from a GameObject's name and the active
 * scene's name. RecordMoment adds a key to this list and to PersistentData only when it is absent,
 * so repeated calls add no duplicates. LoadMomentsFromSave replaces the list with
 * PersistentData's.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class RCG_Moments
{
    public static List<string> Moments = new List<string>();
    // Save/Load
    public static void LoadMomentsFromSave()
    {
        Moments = PersistentData.Instance.Moments;
    }    

    public static void ListMoments()
    {
        Debug.Log("RCG Moments List ---------------");

        for(int i = 0; i < Moments.Count; i++)
        {
            Debug.Log("Moment " + i + ": " + Moments[i]);
        }

        Debug.Log("END RCG Moments List ---------------");
    }

    public static bool HasMomentHappened(GameObject _go)
    {
        bool result = false;

        if(Moments.Contains(GeneratedMoment(_go)))
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Removes the key from Moments only; PersistentData is not called here.
    /// </summary>
    public static void RemoveMoment(GameObject _go)
    {
        Debug.Log("ARE YOU SURE ABOUT THAT?!");

        Moments.Remove(GeneratedMoment(_go));
    }

    public static void RecordMoment(GameObject _go)
    {
        if (!Moments.Contains(GeneratedMoment(_go)))
        {
            string moment = GeneratedMoment(_go);

            Moments.Add(moment);
            PersistentData.Instance.AddMoment(moment);
        }
    }

    /// <summary>
    /// For example, an object "Door" in active scene "Level1" gives "GameObject: Door | Scene:
    /// Level1". Objects sharing a name in the same scene share a key. The key uses the active
    /// scene, not necessarily the scene the object belongs to.
    /// </summary>
    private static string GeneratedMoment(GameObject _go)
    {
        return "GameObject: " + _go.name + " | Scene: " + SceneManager.GetActiveScene().name;
    }
}
