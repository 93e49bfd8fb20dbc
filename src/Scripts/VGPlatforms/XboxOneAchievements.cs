/*
 * Holds a serialized achievement list, yet destroys its own GameObject as soon as it wakes.
 */
using UnityEngine;
using System.Collections.Generic;

public class XboxOneAchievements : Singleton<XboxOneAchievements>
{
    [SerializeField]
    private List<AchievementTracker.AchievementList> _achievementList;

    private void Awake()
    {
        Destroy(gameObject);
    }
}
