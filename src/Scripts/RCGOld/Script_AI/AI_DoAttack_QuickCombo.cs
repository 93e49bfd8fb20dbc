/*
 * Runs a quick-attack combo, optionally preceded by a chase. If the enemy's bDoingChasingAttack
 * flag is set at entry, the state first steers toward a predicted target position and attacks once
 * within range. Otherwise it attacks immediately. A new quick input is chained whenever breakout
 * is enabled and the last swing hit. After more than 10 updates without a new input, a finished
 * animation or climbing hands control back.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_DoAttack_QuickCombo : EnemyAIState
    {
        CombatEntity mTarget = null;
        bool bDoHit = false;

        Fsm targetFSM = null;

        /// <summary>
        /// Counts OnUpdate calls since the last quick input; DoAttack resets it to 0, so the exit
        /// checks below wait for 11 updates after each swing.
        /// </summary>
        int nFrameSinceLastAttack = 0;

        bool bDoingChasingAttack = false;
        /// <summary>
        /// Horizontal gap to the predicted target that triggers the chase attack, copied from the
        /// brain's current attack detail RangeX_Max at entry.
        /// </summary>
        float fRangeToDoChasingAttackX;
        public AI_DoAttack_QuickCombo()
        {
        }

        public override void OnEnter()
        {
            base.OnEnter();
            targetFSM = Enemy._target.Fsm;
            if (Enemy.bDoingChasingAttack == false)
            {
                DoAttack();
                bDoingChasingAttack = false;
            }
            else
            {
                bDoingChasingAttack = true;
                fRangeToDoChasingAttackX = Enemy.FsmAIBrain.mAttackDetail_ToUse.RangeX_Max;
            }
        }

        void DoAttack()
        {
            // Clearing the hit flag before each input means the chain check in OnUpdate needs a
            // hit after this new input.
            Enemy.HasHitTarget = false;
            bDoHit = false;

            EnemyInput.DoInput(EnemyInput.typeOfInput.Quick, 0.04f);
            nFrameSinceLastAttack = 0;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (bDoingChasingAttack)
            {
                Vector3 predictedPositionOfTarget = CombatEnitityMainManager.GetInstance(true).PredictPosition(Enemy._target, 0.1f, 0.1f);
                Vector3 DiffVector = predictedPositionOfTarget - Enemy.transform.position;

                if (Mathf.Abs(DiffVector.x) < fRangeToDoChasingAttackX)
                {
                    DoAttack();
                    bDoingChasingAttack = false;
                }
                else
                {
                    int nDirX = 0;
                    if (DiffVector.x < 0)
                    {
                        nDirX = -1;
                    }
                    else
                    {
                        nDirX = 1;
                    }


                    int nDirZ = 0;
                    // Depth steering has a 0.2 dead zone: a z gap of 0.15 gives 0, so the enemy
                    // closes in along x only.
                    if (Mathf.Abs(DiffVector.z) >= 0.2f)
                    {
                        if (DiffVector.z < 0)
                        {
                            nDirZ = -1;
                        }
                        else
                        {
                            nDirZ = 1;
                        }
                    }

                    EnemyInput.Move(nDirX, nDirZ);
                }

                // While chasing, the combo counter and the exit checks below are skipped entirely.
                return;

                
            }

            nFrameSinceLastAttack++;

            if (Enemy.AnimBreakoutEnabled && Enemy.HasHitTarget)
            {
                DoAttack();
            }

            if (nFrameSinceLastAttack > 10)
            {

                if (Enemy.IsAnimFinished())
                {
                    //Check state of enemy
                    bool ChangeNextState = true;
                    // When an AboboEntity's AIGoToRockAgainAfterAttack returns true, the generic
                    // state change is skipped.
                    if(this.Enemy is AboboEntity)
                    {
                        var aboboEnt = this.Enemy as AboboEntity;
                        if(aboboEnt.AIGoToRockAgainAfterAttack())
                        {
                            ChangeNextState = false;
                        }
                    }

                    if(ChangeNextState)
                    {
                        Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(true);
                    }
                }

                if(Enemy.Fsm.IsCurrentState<EnemyClimb>())
                {
                    Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(true);
                }
            }
                
        }
    }

}
