using System.IO;
using UnityEngine;

// The game's movies: each is an .mp4 file in StreamingAssets/Movies, shown over its first frame while it starts.
public static class CinematicManager
{
    [System.Serializable]
    public class Cinematic
    {
        public string ClipName;
        public Sprite ClipStartFrame;
    }

    public static string GetCinematicPath(Cinematic _cinematic)
    {
        return Path.Combine(Application.streamingAssetsPath, "Movies", _cinematic.ClipName + ".mp4");
    }
}
