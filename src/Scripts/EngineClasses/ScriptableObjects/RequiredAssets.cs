/*
 * Editor-created asset listing the prefabs LoadRequiredAssets makes sure exist: five named core
 * prefabs plus an Assets array validated in the inspector.
 */
using UnityEngine;
using NaughtyAttributes;

[CreateAssetMenu(fileName = "RequiredAssets", menuName = "Data/RequiredAssets", order = 1)]
public class RequiredAssets : ScriptableObject
{
    public GameObject RewiredInput;
    public GameObject RCGAudio;
    public GameObject MusicManager;
    public GameObject GlobalSettings;
    public GameObject Localization;

    [ValidateInput("AllAreIAssetable", "All assets in this list must implement the IAssetable interface!"), ReorderableList]
    public GameObject[] Assets;
    /// <summary>
    /// Returns false if any entry is null or any prefab lacks an IAssetable component; an empty
    /// array passes.
    /// </summary>
    protected bool AllAreIAssetable(GameObject[] _assets)
    {
        bool allAre = true;
        for (int i = 0; i < _assets.Length; i++)
        {
            if (_assets[i] == null)
            {
                return false;
            }
            else if(_assets[i].GetComponent<IAssetable>( ) == null )
            {
                allAre = false;
                break;
            }
        }
        return allAre;
    }
}
