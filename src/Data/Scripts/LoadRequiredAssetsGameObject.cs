/*
 * Placed in a scene, hands its RequiredAssets to LoadRequiredAssets on Awake when the field is
 * set.
 */
using UnityEngine;

public class LoadRequiredAssetsGameObject : MonoBehaviour 
{
    public RequiredAssets _RequriedAsset;

    private void Awake()
    {
        Load();
    }

    public void Load()
    {
        if (_RequriedAsset != null)
        {
            LoadRequiredAssets.OnRuntimeMethodLoad_Caller(_RequriedAsset);
        }
    }
}
