/*
 * On Awake, asks RCGAudio to load each bank named in the serialized list, in list order, without
 * preloading samples.
 */
#region Using Statements

using UnityEngine;

#endregion // Using Statements

public class AudioBankLoader : MonoBehaviour, IAssetable
{
    [SerializeField]
    [FMODUnity.BankRef]
    private string[] _audioBanks = default;

    protected void Awake()
    {
        for (int i = 0; i < _audioBanks.Length; ++i)
        {
            RCGAudio.instance.LoadAudioBank(_audioBanks[i]);
        }
    }
}
