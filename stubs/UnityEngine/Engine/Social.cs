// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms.IAchievement (Unity engine): a local platform, like Unity's own
// editor one, that keeps reported achievement progress in memory (until PlayerLoopDriver.Reset) and loads it back.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Progress is stored per id, and a later report overwrites the earlier one. The callback
    /// always gets true, LoadAchievements returns copies, and SceneReset clears what was kept.
    /// </summary>
    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }

        void ReportProgress(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }

            public void ReportProgress(Action<bool> callback)
            {
                Achievement kept = s_Reported.Find(a => a.id == id);
                if (kept == null)
                {
                    kept = new Achievement { id = id };
                    s_Reported.Add(kept);
                }
                kept.percentCompleted = percentCompleted;
                callback?.Invoke(true);
            }
        }

        private static readonly List<Achievement> s_Reported = new List<Achievement>();

        static Social()
        {
            PlayerLoopDriver.SceneReset += s_Reported.Clear;
        }

        public static IAchievement CreateAchievement() => new Achievement();

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback?.Invoke(s_Reported.ConvertAll(a => (IAchievement)new Achievement { id = a.id, percentCompleted = a.percentCompleted }).ToArray());
        }
    }
}
