/*
 * One Fsm state: entered, ticked in Update and FixedUpdate, then exited.
 */
using UnityEngine;

public interface IState
{
    MonoBehaviour Owner { get; set; }

    void OnEnter();
    void OnUpdate();
    void OnFixedUpdate();
    void OnExit();
}
