// The three volumes the player sets (0 to 1): music, sound effects and voices. A value held by GlobalSettings.
[System.Serializable]
public struct VolumeOption
{
    public float Music;
    public float Sfx;
    public float Vo;
}
