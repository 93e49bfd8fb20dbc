/*
 * Reports when enough players are inside this trigger volume, through an overridable hook and a
 * public callback. Enter and stay callbacks add each player to a list that FixedUpdate empties
 * before each physics step, so the list is rebuilt from fresh contacts every step.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class PlayersInsideTrigger : MonoBehaviour
{
    // How many players need to be inside this trigger for the event to fire.
    enum RequiredPlayers
    {
        /// <summary>
        /// All is zero, but it is not used as a count; the count is read from the alive players
        /// instead.
        /// </summary>
        All = 0,
        One = 1,
        Two = 2
    }
    [BoxGroup("Players Enter Trigger settings")] [Tooltip("This many players must be inside for this event to fire. It can be explicitly one or two or implicitly all players which can mean all those who are alive. Explicitly setting two makes this multiplayer exclusive( and both players must be alive and inside )")]
    [SerializeField]
    private RequiredPlayers m_RequiredPlayers = RequiredPlayers.All;

    public Action<List<GameObject>, int> m_RequiredPlayersAreInsideEvent;
    
    [BoxGroup("Players Enter Trigger settings")] [Tooltip("This is per scene. As in the player could re-enter the scene and this may occur again.")]
    [SerializeField]
    private bool m_TriggerOnlyOnce;
    /// <summary>
    /// Counts firings; with m_TriggerOnlyOnce set, any value above zero stops all further
    /// processing.
    /// </summary>
    private int m_TriggeredCount = 0;
    
    protected virtual void Start()
    {
    }

    // players still inside are re-added every physics step by OnTriggerStay.
    private void FixedUpdate()
    {
        m_PlayersInside.Clear();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (IsObjectPlayer(other))
        {
            PlayerEntered(other.gameObject);
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (IsObjectPlayer(other))
        {
            PlayerEntered(other.gameObject);
        }
    }

    private bool IsObjectPlayer(Collider other)
    {
        // A collider counts only if it has both the Player tag and a VALLARIA.Player component.
        if (other.CompareTag("Player") && other.GetComponent<VALLARIA.Player>() != null)
        {
            return true;
        }

        return false;
    }

    private List<GameObject> m_PlayersInside = new List<GameObject>();
    private void PlayerEntered(GameObject player)
    {
        if (m_TriggerOnlyOnce && m_TriggeredCount > 0)
            return;
        

        // Enter and Stay can both report the same player in one step, so duplicates would
        // otherwise inflate the count.
        if (!m_PlayersInside.Contains(player))
        {
            m_PlayersInside.Add(player);
        }

        int requiredPlayerCount = 1;
        
        if (m_RequiredPlayers == RequiredPlayers.All)
        {
            // With two alive players, one inside is not enough; if none are alive, the count is
            // zero and any player fires it.
            requiredPlayerCount = PlayerManager.Instance.GetNumberOfAlivePlayers();
        }
        else
        {
            requiredPlayerCount = (int) m_RequiredPlayers;
        }
        
        // This is checked on every qualifying callback, so without m_TriggerOnlyOnce it can fire
        // again each physics step.
        if (m_PlayersInside.Count >= requiredPlayerCount)
        {
            m_TriggeredCount++;
            // The hook runs before the event, and both get the shared list, which is cleared next
            // step.
            RequiredPlayersAreInside(m_PlayersInside, m_TriggeredCount);
            if (m_RequiredPlayersAreInsideEvent != null)
            {
                m_RequiredPlayersAreInsideEvent(m_PlayersInside, m_TriggeredCount);
            }
        }
    }

    protected virtual void RequiredPlayersAreInside(List<GameObject> playersInside, int triggeredCount)
    {
    }
}
