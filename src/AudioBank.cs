/*
 * Data assets that group event paths with Unity audio clips, used when one-shots play without
 * FMOD.
 */
using UnityEngine;

[System.Serializable]
public class AudioEventData
{
    public AudioClip[] m_clips;
    public string m_path = string.Empty;
}

[CreateAssetMenu(fileName = "AudioBank", menuName = "/Audio Data/Create Audio Bank", order = 10)]
public class AudioBank : ScriptableObject
{
    public AudioEventData[] m_audioEvents;
}
