/*
 * Gates door transitions behind a short startup delay and directional input. The constructor
 * starts a 0.2-second countdown, and Update must be called every frame to run it down. Once it
 * reaches zero, CanSwitch accepts a door in three cases: the input pushes toward the door's enter
 * direction, the door allows entry by falling and the player is in the fall state, or the door's
 * optional alternative direction matches. The timer is never reset in this class, so the delay
 * applies once per instance.
 */
using UnityEngine; 

public class PlayerDoorSwitch 
{ 
	public Door DoorEntered = null; 
 
	VALLARIA.Player _player; 
 
	const float _timeUntilAllowed = 0.2f; 
 
	float _switchTimer; 
 
 
	public PlayerDoorSwitch(VALLARIA.Player player) 
	{ 
		_player = player; 
		// Starting at the full delay blocks every switch for the first 0.2 seconds after
		// construction.
		_switchTimer = _timeUntilAllowed; 
	} 

	public bool CanSwitch(Door door) 
	{ 
		if (_switchTimer > 0) 
			return false; 
 
		// The input sign is the opposite of the direction name: a Left door takes positive
		// horizontal input and a Right door takes negative; an Up door takes negative vertical
		// input and a Down door takes positive.
		if (door.DoorData.DoorEnterDirection == DoorEnterDirection.Left && _player.CombatInput.HorizontalDir > 0) 
			return true; 
 
		if (door.DoorData.DoorEnterDirection == DoorEnterDirection.Right && _player.CombatInput.HorizontalDir < 0) 
			return true; 
 
		if (door.DoorData.DoorEnterDirection == DoorEnterDirection.Up && _player.CombatInput.VerticalDir < 0) 
			return true; 
 
		if (door.DoorData.DoorEnterDirection == DoorEnterDirection.Down && _player.CombatInput.VerticalDir > 0) 
			return true; 
 
		if (door.DoorData.CanEnterDoorByFalling) 
		{
			if (_player.Fsm.IsCurrentState<VALLARIA.PlayerFall>())
				return true; 
		}

		if (door.DoorData.UseAlternativeDirectionToo) 
		{ 
			if (door.DoorData.DoorEnterDirection_Alternative == DoorEnterDirection.Left && _player.CombatInput.HorizontalDir > 0) 
				return true; 
 
			if (door.DoorData.DoorEnterDirection_Alternative == DoorEnterDirection.Right && _player.CombatInput.HorizontalDir < 0) 
				return true; 
 
			if (door.DoorData.DoorEnterDirection_Alternative == DoorEnterDirection.Up && _player.CombatInput.VerticalDir < 0) 
				return true; 
 
			if (door.DoorData.DoorEnterDirection_Alternative == DoorEnterDirection.Down && _player.CombatInput.VerticalDir > 0) 
				return true; 
		} 

		return false; 
	} 

	public void Update() 
	{ 
		// The countdown stops once it is at or below zero, so the timer can end slightly negative
		// but never keeps falling.
		if (_switchTimer <= 0) 
			return; 
		 
		_switchTimer -= Time.deltaTime; 
	} 
} 
