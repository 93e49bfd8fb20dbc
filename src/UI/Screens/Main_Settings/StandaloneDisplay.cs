using System.Collections.Generic;
using UnityEngine;

// The desktop build's display settings: the screen's resolutions (each size once) and full screen or windowed.
public static class StandaloneDisplay
{
    public static bool IsFullScreen()
    {
        return Screen.fullScreen;
    }

    public static Resolution[] GetSupportedResolutions()
    {
        List<Resolution> supported = new List<Resolution>();
        Resolution[] all = Screen.resolutions;
        for (int i = 0; i < all.Length; ++i)
        {
            if (!supported.Exists(res => res.width == all[i].width && res.height == all[i].height))
            {
                supported.Add(all[i]);
            }
        }
        return supported.ToArray();
    }

    // The game's own size (Screen.currentResolution is the desktop's when windowed).
    public static Resolution GetCurrentResolution()
    {
        Resolution current = new Resolution();
        current.width = Screen.width;
        current.height = Screen.height;
        return current;
    }

    public static void SetResolution(int _width, int _height, bool _fullScreen)
    {
        Screen.SetResolution(_width, _height, _fullScreen);
    }
}
