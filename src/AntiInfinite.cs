/*
 * Tracks the hits one enemy takes and triggers a counterattack when the same attack repeats or
 * enough damage lands while the enemy is in the hit, idle or walk state. OnHit counts hits in a
 * row that share an attack name. Update clears that count and the blocking flag two seconds after
 * the last hit, so it must run every frame. CheckRetaliationByHP checks the difference reported by
 * the entity against the AI setting, then either retaliates or raises the blocking flags.
 * Retaliate calls back into the entity, then Reset takes the current stamina as the new baseline.
 */
using UnityEngine;
using VALLARIA;

public class AntiInfinite
{
    public AntiInfinite(EnemyEnitity enemyEnitity)
    {
        _enemyEnitity = enemyEnitity;

        _sameAttackCount = 0;
        _forgetTimer = _forgetTime;
    }

    public void OnHit(string attackName)
    {
        _forgetTimer = _forgetTime;
        // Example: attacks A, A, A, each within two seconds of the last, give counts 1, 2 and 3.
        // The third reaches the limit and retaliates, and Reset sets the count back to zero.
        if (attackName == _lastAttackName)
        {
            _sameAttackCount++;
            if (_sameAttackCount >= _hitsTillRetaliate)
            {
                Retaliate();
            }
        }
        else
        {
            // A different attack starts a new streak at one, not zero, because this hit already
            // counts.
            _sameAttackCount = 1;
        }
        _lastAttackName = attackName;
    }

    public void CheckRetaliationByHP(int currntDamage = 0)
    {
        if (_enemyEnitity != null)
        {
            AISetting aISetting = _enemyEnitity._AISetting;
            if (aISetting != null)
            {
                float RetaliateHPCount = aISetting.Retaliate_AfterManyHitsWithoutIdle_HPCount;
                if (_enemyEnitity.IsLying)
                {
                    return;
                }

                // A zero or negative threshold turns off retaliation based on HP.
                if (RetaliateHPCount <= 0)
                {
                    return;
                }

                if(_enemyEnitity.Fsm.IsCurrentState<EnemyGetHit>() ||
                   _enemyEnitity.Fsm.IsCurrentState<EnemyIdle>() ||
                   _enemyEnitity.Fsm.IsCurrentState<EnemyWalk>()
                    )
                { 
                }
                else
                {
                    return;
                }

                DebugLog(string.Format("SaI: {0}, currStam: {1}", _enemyEnitity.GetRetaliate_StaminaAtIdle(),
                        _enemyEnitity.Stamina)
                    );

                int diff = _enemyEnitity.GetRetaliate_Difference(currntDamage);

                DebugLog(string.Format("diff: {0}, HPToRetaliate: {1}", diff, RetaliateHPCount));

                if (diff >= RetaliateHPCount)
                {
                    if (_enemyEnitity._AISetting.Retaliate_AftersHPCount_ByBlocking)
                    {
                        // Reset and the forget timer leave _BlockRetaliate set; only
                        // TurnOffBlockRetaliation clears it.
                        _doBlocking = true;
                        _BlockRetaliate = true;
                    }
                    else
                    {
                        Retaliate();
                    }
                }
            }
        }
    }

    public void Reset()
    {
        DebugLog("Reset");
        _enemyEnitity.SetRetaliate_StaminaAtIdle(_enemyEnitity.Stamina);
        _sameAttackCount = 0;
        // A zero timer stops Update from counting down until the next hit restarts it.
        _forgetTimer = 0;

        _doBlocking = false;
    }

    public void TurnOffBlockRetaliation()
    {
        _BlockRetaliate = false;
    }

    private void Retaliate()
    {
        DebugLog("Retaliate");
        _enemyEnitity.RetaliateAfterHit();
        Reset();
    }
    public void Update()
    {
        if (_forgetTimer > 0)
        {
            _forgetTimer -= Time.deltaTime;
            if (_forgetTimer <= 0)
            {
                _sameAttackCount = 0;
                _doBlocking = false;
            }
        }
    }

    protected void DebugLog(string szDebug)
    {
    }


    private const int _hitsTillRetaliate = 3;
    private const float _forgetTime = 2f;
    private EnemyEnitity _enemyEnitity;
    private string _lastAttackName;
    private int _sameAttackCount;
    private float _forgetTimer;

    public bool _doBlocking;

    public bool _BlockRetaliate;
}
