// Stand-in for Steamworks.SteamUserStats (Steamworks.NET): achievements kept in memory, nothing sent.
// Calls fail (return false) while Steam is not signed in, as the real API does.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly HashSet<string> _achieved = new HashSet<string>();

        static SteamUserStats()
        {
            UnityEngine.PlayerLoopDriver.SceneReset += () => _achieved.Clear();
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = SteamManager.Initialized && _achieved.Contains(pchName);
            return SteamManager.Initialized;
        }

        public static bool SetAchievement(string pchName)
        {
            if (!SteamManager.Initialized)
            {
                return false;
            }
            _achieved.Add(pchName);
            return true;
        }

        public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
        {
            // Only shows a progress pop-up in the Steam overlay.
            return SteamManager.Initialized && !_achieved.Contains(pchName);
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (!SteamManager.Initialized)
            {
                return false;
            }
            if (bAchievementsToo)
            {
                _achieved.Clear();
            }
            return true;
        }
    }
}
