using System;
using System.Collections.Generic;
using UnityEngine;

// The state machine of a CombatEntity (players and enemies), a component beside it.
// Each state type is created once, with the entity as its Owner.
// A change asked for during a frame waits as the next state: the highest priority wins, a later ask wins a tie.
// It is entered at the start of the next FixedUpdate or Update, before the current state runs;
// the leaving state's OnExit can still read it with IsNextState.
public class Fsm : MonoBehaviour
{
    public Action _action_stateChange;

    public float StateTime { get; private set; }

    protected CombatEntity _owner;
    private Dictionary<Type, IState> _states = new Dictionary<Type, IState>();
    private IState _currentState;
    private IState _nextState;
    private IState _previousState;
    private int _nextStatePriority;

    public static Fsm Init(CombatEntity owner)
    {
        Fsm fsm = Array.Find(owner.GetComponents<Fsm>(), f => f.GetType() == typeof(Fsm));
        if (fsm == null)
        {
            fsm = owner.gameObject.AddComponent<Fsm>();
        }

        fsm._owner = owner;
        return fsm;
    }

    public IState ChangeState<T>(int priority = -1) where T : IState, new()
    {
        if (_nextState != null && priority < _nextStatePriority)
        {
            return null;
        }

        _nextState = GetState<T>();
        _nextStatePriority = priority;
        return _nextState;
    }

    public bool IsCurrentState<T>() where T : IState
    {
        return IsState<T>(_currentState);
    }

    public bool IsNextState<T>() where T : IState
    {
        return IsState<T>(_nextState);
    }

    public bool IsPreviousState<T>() where T : IState
    {
        return IsState<T>(_previousState);
    }

    public IState GetCurrentState()
    {
        return _currentState;
    }

    public IState GetNextState()
    {
        return _nextState;
    }

    private void FixedUpdate()
    {
        EnterNextState();

        if (_currentState != null)
        {
            _currentState.OnFixedUpdate();
        }
    }

    private void Update()
    {
        EnterNextState();

        if (_currentState != null)
        {
            _currentState.OnUpdate();
        }

        StateTime += Time.deltaTime;
    }

    private void EnterNextState()
    {
        if (_nextState == null)
        {
            return;
        }

        IState next = _nextState;
        if (_currentState != null)
        {
            _currentState.OnExit();
        }

        // A change asked for in OnExit stays the next state.
        if (_nextState == next)
        {
            _nextState = null;
        }

        _previousState = _currentState;
        _currentState = next;
        StateTime = 0f;
        _currentState.OnEnter();

        if (_action_stateChange != null)
        {
            _action_stateChange();
        }
    }

    private IState GetState<T>() where T : IState, new()
    {
        IState state;
        if (!_states.TryGetValue(typeof(T), out state))
        {
            state = new T();
            state.Owner = _owner;
            _states.Add(typeof(T), state);
        }

        return state;
    }

    // Exact type: a derived state (PlayerRun : PlayerWalk) is not its base state.
    private static bool IsState<T>(IState state)
    {
        return state != null && state.GetType() == typeof(T);
    }
}
