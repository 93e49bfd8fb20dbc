/*
 * Drives a jumping heavy attack through a frame counter advanced on each OnFixedUpdate call.
 * OnEnter fixes the horizontal direction toward the target and resets the counter and attack flag.
 * The counter then runs a short wind-up, a max-strength jump and a run of steering frames. After
 * that, the heavy input fires once as vertical speed falls, and landing hands control back.
 */
using UnityEngine;

namespace VALLARIA
{
    public class AI_DoAttack_JumpHeavy : EnemyAIState
    {
        /// <summary>
        /// Chosen once in OnEnter: 1 when the enemy is left of the target, otherwise -1, including
        /// when both x values are equal.
        /// </summary>
        int mDirectionToJumpTo = 0;
        int mFrame = 0;
        /// <summary>
        /// Makes the heavy input fire only once per jump rather than on every airborne step after
        /// the peak.
        /// </summary>
        bool bAlreadyAttack = false;

        public AI_DoAttack_JumpHeavy()
        {
        }

        public override void OnEnter()
        {
            base.OnEnter();
            if (Enemy.transform.position.x < Enemy._target.transform.position.x)
            {
                mDirectionToJumpTo = 1;
            }
            else
            {
                mDirectionToJumpTo = -1;
            }

            mFrame = 0;
            bAlreadyAttack = false;
        }

        void DoBeginningAction()
        {
            EnemyInput.Move(mDirectionToJumpTo, 0);
            Enemy.SetJumpImpulse(EnemyEnitity.enum_JumpImpulse.Attack);
            this.EnemyInput.Jump_Max();
        }

        void StopAction()
        {
            EnemyInput.Move(0, 0);
        }

        void DoAttack()
        {
            this.EnemyInput.DoInput(EnemyInput.typeOfInput.Special, 0.02f);
        }

        void DoEachFrame()
        {
            //Cancel if grappled
            if (Enemy.Climb.IsClimbing)
            {
                Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(true);
            }

            // Counter trace: at 0 it only advances, at 1 it adds movement, and at 2 it starts the
            // jump. From 3 to 10 it keeps steering. From 11 on it stops counting, and the airborne
            // and landing branch runs.
            if (mFrame <= 0)
            {
                mFrame++;
            }
            else if (mFrame <= 1)
            {
                mFrame++;
                EnemyInput.Move(mDirectionToJumpTo, 0);
            }
            else if (mFrame <= 2)
            {
                mFrame++;
                EnemyInput.Move(mDirectionToJumpTo, 0);
                DoBeginningAction();
            }
            else if (mFrame <= 10)
            {
                mFrame++;
                this.EnemyInput.Move(mDirectionToJumpTo, 0);
            }
            else
            {
                if (Enemy.IsGrounded == false)
                {
                    EnemyInput.Move(mDirectionToJumpTo, 0);

                    if (Enemy.EntityPhysics.Velocity.y < 1f && bAlreadyAttack == false)
                    {
                        bAlreadyAttack = true;
                        this.EnemyInput.DoInput(EnemyInput.typeOfInput.Heavy, 0.02f);
                    }
                }
                else
                {
                    StopAction();
                    Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(true);
                }
            }
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            DoEachFrame();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }
    }
}
