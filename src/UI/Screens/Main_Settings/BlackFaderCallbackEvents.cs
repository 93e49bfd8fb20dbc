/*
 * Forwards calls to its two public methods to the static OnFadeOutComplete and OnFadeInComplete
 * actions, notifying whatever code subscribed to them.
 */
using System;
using UnityEngine;

public class BlackFaderCallbackEvents : MonoBehaviour
{
    public static Action OnFadeInComplete;
    public static Action OnFadeOutComplete;

    public void OnFadedOut()
    {
        OnFadeOutComplete.Invoke();
    }

    public void OnFadedIn()
    {
        OnFadeInComplete.Invoke();
    }
}
