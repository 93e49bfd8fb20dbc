/*
 * Declares six string stat identifiers and a FlushTime constant of 300, and destroys its own
 * GameObject as soon as it wakes.
 */
using UnityEngine;

public class XboxOneStats : Singleton<XboxOneStats>
{
    private const string StatTimePlayed = "0";
    private const string StatBaddiesBeaten = "1";
    private const string StatAccessoriesAcquired = "2";
    private const string StatBucksSpent = "3";
    private const string StatBossesClobbered = "4";
    private const string StatSpeedruniestCompletion = "5";
    private const float FlushTime = 300f;

    private void Awake()
    {
        Destroy(gameObject);
    }
}
