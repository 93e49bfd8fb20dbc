/*
 * Runs hitstop for one combat entity: it freezes the animator for a short time and makes a hit
 * victim shake sideways. An attacker calls Pause, which either applies at once, defers until the
 * entity allows pausing, or, if already paused, only extends to the victim. The victim is paused
 * through VictimPause at the end of the frame. Update counts the timer down, runs the wiggle and
 * ends the pause.
 */
using System.Collections;

using UnityEngine;
using VALLARIA;

public class PauseOnHit
{
    public bool IsPaused { get; private set; }
    private readonly CombatEntity _combatEntity;
    private float _timer;
    private float _pauseTime;
    private float _oldSpeed;
    private bool _delayedPause;
    private const float _minimumPauseTime = 0.1f;

    private CombatEntity _victim;

    private bool _wiggle;
    private const float _wiggleTime = 0.07f;
    private const float _wiggleOffsetX = 0.03125f;
    private float _wiggleTimer;
    private int _wigglePosIndex;
    private int _wiggleDir = 1;
    /// <summary>
    /// Sprite offsets cycled in order: right by 1/32, center, left by 1/32, center.
    /// </summary>
    private float[] _wigglePositions = new float[] { _wiggleOffsetX, 0, -_wiggleOffsetX, 0 };

    public PauseOnHit(CombatEntity combatEntity)
    {
        _combatEntity = combatEntity;
    }

    public void Update()
    {
        _timer -= Time.deltaTime;

        if (IsPaused)
        {
            UpdateWiggle();

            if (_timer <= 0)
            {
                UnPause();
            }
        }

        if (_combatEntity.IsGettingHit)
        {
            _delayedPause = false;
        }

        if (_delayedPause 
        && _combatEntity.CanPauseOnHit)
        {
            _delayedPause = false;
            _Pause(_pauseTime);
        }
    }

    public void Pause(float pauseTime, CombatEntity victim, bool shouldVictimPause)
    {
        // Any nonzero request is replaced by the global PauseTime unless that is near zero; e.g. a
        // 0.3 request becomes 0.15 with the default setting.
        if (!Mathf.Approximately(pauseTime, 0) && !HitstopManager.instance.IsPauseTimeZero())
        {
            pauseTime = HitstopManager.instance.PauseTime;
        }
            
        // No pause for a zero length, or while this entity is itself being hit.
        if (Mathf.Approximately(pauseTime, 0) || _combatEntity.IsGettingHit)
        {
            return;
        }

        _victim = shouldVictimPause 
            ? victim 
            : null;
        _delayedPause = false;
        _pauseTime = pauseTime;

        // Already paused: the timer is not restarted; only the victim is paused.
        if (IsPaused)
        {
            if (_victim != null && HitstopManager.instance.ShouldPauseVictim)
            {
                _victim.PauseOnHit.VictimPause(_pauseTime);
            }

            return;
        }

        if (_combatEntity.CanPauseOnHit)
        {
            _Pause(pauseTime);
        }
        else
        {
            _delayedPause = true;
        }
    }

    private void _Pause(float pauseTime)
    {
        if (!Mathf.Approximately(pauseTime, 0) && !HitstopManager.instance.IsPauseTimeZero())
        {
            pauseTime = HitstopManager.instance.PauseTime;
            _pauseTime = pauseTime;
        }

        _timer = pauseTime;

        // Animator speed is saved only on the first pause, so a repeat call cannot save 0. A speed
        // of 0 or less is saved as 1, so unpausing resumes animation.
        if (!IsPaused)
        {
            if (_combatEntity.Animator.speed > 0)
            {
                _oldSpeed = _combatEntity.Animator.speed;
            }
            else
            {
                _oldSpeed = 1;
            }

            _combatEntity.Animator.speed = 0;
        }

        IsPaused = true;

        if (_victim != null && HitstopManager.instance.ShouldPauseVictim)
        {
            _victim.PauseOnHit.VictimPause(_pauseTime);
        }
    }

    public void VictimPause(float pauseTime)
    {
		EnemyEnitity enemy = _combatEntity as EnemyEnitity;
		// Recruit-assist enemies never get victim pauses. Inactive objects are skipped because
		// Unity cannot start coroutines on them.
		if(enemy != null)
		if(enemy.IsRecruitAssistEntity())
		{
			return;
		}
		
        if (_combatEntity.gameObject.activeInHierarchy)
        {
            _combatEntity.StartCoroutine(_VictimPause(pauseTime));
        }
    }

    private IEnumerator _VictimPause(float pauseTime)
    {
        // The wiggle always starts, but the animator freezes only if by then the victim is
        // grounded and being hit.
        yield return new WaitForEndOfFrame();

        StartWiggle();

        if (_combatEntity.IsGrounded 
        && _combatEntity.IsGettingHit)
        {
            _Pause(pauseTime);
        }
    }

    public void UnPause()
    {
        EndWiggle();

        if (!IsPaused)
        {
            return;
        }

        _combatEntity.Animator.speed = _oldSpeed;
        IsPaused = false;
        _victim = null;
    }

    public bool HasPausedForMinimumTime()
    {
        if (!IsPaused)
        {
            return true;
        }

        // Default 0.15 s pause with combos allowed: this returns true once the timer drops below
        // 0.05, that is after 0.1 s. Without combos the timer must fall below 0, which Update
        // turns into an unpause.
        var minimumPauseTime = HitstopManager.instance.CanComboDuringPause 
            ? _minimumPauseTime
            : _pauseTime;

        return _timer < _pauseTime - minimumPauseTime;
    }

    #region Wiggle
    private void UpdateWiggle()
    {
        if (!_wiggle)
        {
            return;
        }

        _wiggleTimer -= Time.deltaTime;

        // Every 0.07 s the sprite moves to the next offset in the cycle.
        if (_wiggleTimer <= 0)
        {
            _wiggleTimer = _wiggleTime;
            _wiggleDir *= -1;
            SetNextWigglePos();
        }
    }

    private void StartWiggle()
    {
        _wiggle = true;
        _wiggleTimer = _wiggleTime;
        SetNextWigglePos();
    }

    private void EndWiggle()
    {
        _wiggle = false;
        SetWiggleX(0);
    }

    private void SetWiggleX(float x)
    {
        if (_combatEntity.CharacterSprite == null)
        {
            return;
        }

        _combatEntity.CharacterSprite.transform.parent.SetLocalX(x);
    }

    private void SetNextWigglePos()
    {
        SetWiggleX(_wigglePositions[_wigglePosIndex]);

        _wigglePosIndex++;
        if (_wigglePosIndex >= _wigglePositions.Length)
        {
            _wigglePosIndex = 0;
        }
    }
    #endregion Wiggle
}
