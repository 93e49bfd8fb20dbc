/*
 * Unlocks one bus stop when the required players are inside this trigger. At start it switches
 * itself off if there is no target or the target is already unlocked, so it only acts for
 * undiscovered stops.
 */
using System.Collections.Generic;
using UnityEngine;

public class BusStopDiscoveryTrigger : PlayersInsideTrigger
{
    [Tooltip("If the target bus stop is already unlocked, this object will disable itself so it doesn't occur again.")]
    public BusStop m_BusStopToUnlock;

    protected override void Start()
    {
        base.Start();

        if (m_BusStopToUnlock == null)
        {
            gameObject.SetActive(false);
            return;
        }

        if (Singleton<BusStopData>.instance.IsStopUnlocked(m_BusStopToUnlock.UniqueName))
        {
            gameObject.SetActive(false);
        }
    }

    protected override void RequiredPlayersAreInside(List<GameObject> playersInside, int triggeredCount)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (m_BusStopToUnlock == null)
        {
            return;
        }

        // The object stays active after unlocking, so later trigger events stop here instead of
        // unlocking again.
        if (Singleton<BusStopData>.instance.IsStopUnlocked(m_BusStopToUnlock.UniqueName))
        {
            return;
        }

        Singleton<BusStopData>.instance.UnlockBusStop(m_BusStopToUnlock.UniqueName);

        if (BusStop.AreMinimumNumberOfBusStopsUnlockedForUse())
        {
        }
    }
}
