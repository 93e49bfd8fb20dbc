using System;
using System.Collections.Generic;
using UnityEngine;
using VALLARIA;

// The enemies' AI state machine, a component beside the EnemyEnitity; disabling it stops the AI.
// Same rules as Fsm: one state of each type, a change waits as the next state (highest priority wins,
// a later ask wins a tie) and is entered at the start of the next FixedUpdate or Update.
public class Fsm_AIBrain : MonoBehaviour
{
	public AISetting.AttackDetails mAttackDetail_ToUse;

	private EnemyEnitity _owner;
	private Dictionary<Type, IState> _states = new Dictionary<Type, IState>();
	private IState _currentState;
	private IState _nextState;
	private int _nextStatePriority;

	public static Fsm_AIBrain Init_AIBrain(EnemyEnitity owner)
	{
		Fsm_AIBrain brain = owner.GetComponent<Fsm_AIBrain>();
		if (brain == null)
		{
			brain = owner.gameObject.AddComponent<Fsm_AIBrain>();
		}

		brain._owner = owner;
		return brain;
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

	public IState GetCurrentState()
	{
		return _currentState;
	}

	// Waiting to attack, closing in to attack, or attacking, now or as the next state.
	public bool IsAboutToOrIsAttackingSomeone()
	{
		return IsAttackState(_currentState) || IsAttackState(_nextState);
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

		_currentState = next;
		_currentState.OnEnter();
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

	private static bool IsState<T>(IState state)
	{
		return state != null && state.GetType() == typeof(T);
	}

	private static bool IsAttackState(IState state)
	{
		return state is AI_ReadyToAttack
			|| state is AI_MoveToAttackRange
			|| state is AI_DoAttack_QuickCombo
			|| state is AI_DoAttack_Heavy
			|| state is AI_DoAttack_ForwardHeavy
			|| state is AI_DoAttack_Special
			|| state is AI_DoAttack_ForwardSpecial
			|| state is AI_DoAttack_JumpQuick
			|| state is AI_DoAttack_JumpHeavy
			|| state is AI_DoAttack_Running_Base;
	}
}
