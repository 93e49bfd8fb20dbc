/*
 * When enabled, invokes OnMomentHasOccured or OnMomentHasntOccured depending on whether
 * RCG_Moments has recorded this GameObject in the active scene. ListMoments is an inspector button
 * that logs the whole list.
 */
using UnityEngine;
using UnityEngine.Events;

public class RCG_MomentChecker : MonoBehaviour
{
    [NaughtyAttributes.Button(null)]
    void ListMoments()
    {
        RCG_Moments.ListMoments();
    }

    public UnityEvent OnMomentHasOccured;
    public UnityEvent OnMomentHasntOccured;

    private void OnEnable()
    {
        if (RCG_Moments.HasMomentHappened(gameObject))
            OnMomentHasOccured.Invoke();
        else
            OnMomentHasntOccured.Invoke();
    }
}
