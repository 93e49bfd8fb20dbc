/*
 * Adds a set fraction to an achievement's completion percentage when AchievementGet runs, reading
 * the current value from AchievementTracker first.
 */
using System;
using UnityEngine;

public class AchievementAccessor : MonoBehaviour
{
    #region Private Members
    [SerializeField]
    private AchievementTracker.AchievementList _achievement;

    [SerializeField, Range(0, 1)]
    private float _percentTowardComplete;
    #endregion

    #region Main Functions

    public void AchievementGet()
    {
        float currentPercent = AchievementTracker.Instance.GetAchievementPercentComplete(_achievement);

        // Example: a current 0.4 plus 0.25 sends 0.65.
        AchievementTracker.Instance.SetAchievementPercentComplete(_achievement, currentPercent + _percentTowardComplete);
    }
    #endregion

}
