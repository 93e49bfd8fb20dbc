/*
 * Sets the global GameState to the chosen State when the scene starts.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameState_StartStateSetter : MonoBehaviour
{
    public GameStates State;
    protected void Start()
    {
        GameState.CurrentState = State;
    }
}
