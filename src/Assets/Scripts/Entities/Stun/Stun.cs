/*
 * Tracks a stun meter for one combat entity. Hits drain CurrentStun from its maximum of 70, and
 * dropping below zero sets StunPending, which halts recovery until SetStunned is called. While
 * stunned, a _stunTime countdown runs and then Reset refills the meter. Otherwise the meter
 * regenerates at _recoverRate per second up to the maximum.
 */
using UnityEngine;

[System.Serializable]
public class Stun
{
	[SerializeField] bool _canBeStun = true;

    float _timeDoNotGetHitCountDown = 0.0f;

	CombatEntity _combatEntity;
	float _stunTimer;

	float _maxStun = 70;
	[SerializeField] float _recoverRate = 1;
	[SerializeField] float _stunTime = 5;
    float _timeDoNotGetHit = 1.0f;

    public bool _DefaultToBegging { get; set; }
	public bool _ForceStun { get; set; }
	public float CurrentStun { get; set; }
	public bool StunPending { get; set; }
	public bool Stunned { get; set; }

	public void SetCombatEntity(CombatEntity combatEntity)
	{
		_combatEntity = combatEntity;
		Reset();
	}

    public bool _SetCountdownTimerForInvinibility { get; set; }

	public void SetStunned()
	{

        if (_canBeStun == false)
        {
            return;
        }

		Stunned = true;
		StunPending = false;
		_stunTimer = _stunTime;

        // While this flag is false the stun grants no hit-immunity window. The method then sets it
        // true and Reset leaves it alone, so later stuns get _timeDoNotGetHit seconds of immunity.
        if(_SetCountdownTimerForInvinibility)
        {
            _timeDoNotGetHitCountDown = _timeDoNotGetHit;
        }
        else
        {
            _timeDoNotGetHitCountDown = 0.0f;
        }

        _SetCountdownTimerForInvinibility = true;
    }

	public void Reset()
	{
		CurrentStun = _maxStun;
		StunPending = false;
		Stunned = false;

        _timeDoNotGetHitCountDown = 0.0f;

		_ForceStun = false;

	}

	public void Reduce(float amount)
	{
        if (_canBeStun == false)
        {
            return;
        }

		// Example: CurrentStun 10 and amount 15 give -5, which is clamped to 0 and sets
		// StunPending; landing exactly on 0 does not set it.
		CurrentStun -= amount;

		if (CurrentStun < 0)
		{
			CurrentStun = 0;
			StunPending = true;
		}
	}

	public void ForceStun(bool bStun)
	{
		_ForceStun = bStun;

		if (_ForceStun)
		{
			// Reset clears _ForceStun, so the flag is set again afterwards; passing false only
			// clears the flag.
			Reset();
			_ForceStun = true;
		}
	}

	public void Update(float timeDelta)
	{
		if (Stunned)
		{
			_stunTimer -= timeDelta;
            _timeDoNotGetHitCountDown -= timeDelta;

			// The immunity countdown only runs while stunned, and Reset zeroes it when the stun
			// ends.
			if (_stunTimer < 0)
			{
				Reset();
			}

			return;
		}

		if(StunPending)
		{
			return;
		}

		CurrentStun += _recoverRate * timeDelta;

		if (CurrentStun > _maxStun)
		{
			CurrentStun = _maxStun;
		}
	}

    public bool CanBeHit()
    {
        return _timeDoNotGetHitCountDown <= 0.0f;
    }
}
