/*
 * Holds each player's UI_BusStopMenu at the index given by PlayerNum, so m_PlayerMenus must list
 * player one first, and keeps a single Open flag.
 */
using System.Collections.Generic;
using UnityEngine;

// Opens and closes the bus stop menu of each player.

public class UI_BusStopMenuManager : Singleton<UI_BusStopMenuManager>
{
    public enum PlayerNum
    {
        One,
        Two,
    }

    public bool Open;
    
    [SerializeField]
    private List<UI_BusStopMenu> m_PlayerMenus;
    
    /// <summary>
    /// Pauses the game state before opening. Open is shared by both players, so closing either menu
    /// sets it false.
    /// </summary>
    public void OpenMenu(PlayerNum player)
    {
        GameState.CurrentState = GameStates.Paused;
        m_PlayerMenus[(int)player].Open();
        Open = true;
    }
    
    public void CloseMenu(PlayerNum player)
    {
        m_PlayerMenus[(int)player].Close();
        Open = false;
    }
}
