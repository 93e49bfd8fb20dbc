/*
 * Inspector buttons for spawning, killing and respawning one effect prefab on this object, keeping
 * only the latest spawned handle.
 */
using NaughtyAttributes;
using UnityEngine;
using quaveLia;
using VALLARIA;

public class TestVfx : MonoBehaviour
{
    public GameObject VfxPrefab;

    private VfxObject _vfxObject;

    //---------------------------------------------------------------------------------------
    [Button]
    private void Play()
    {
        VfxManager.Flags flags = VfxManager.Flags.InheritParentPosition;
        _vfxObject = VfxManager.Get.Play(VfxPrefab, transform, flags);
        VfxHelper.SetSortProxy(_vfxObject, int.MinValue);
    }

    //---------------------------------------------------------------------------------------
    [Button]
    private void Stop()
    {
        VfxManager.Get.KillVfxObject(_vfxObject);
    }

    //---------------------------------------------------------------------------------------
    [Button]
    private void RemoveAndPlayAgain()
    {
        // Stop runs first so it kills the old handle before Play overwrites it; an effect from an
        // earlier Play without a Stop is no longer tracked.
        Stop();
        Play();
    }
}
