/*
 * Performs a super jump in a direction taken from Enemy.SuperJumpDirection and steers that way on
 * every update. OnEnter sets the super-jump impulse, jumps at max and calls
 * SetAIChangeState(false). Landing restores the flag and returns through
 * ChangeState_GoToTargetBaseOnIndexOfAttackBy(false), and OnExit restores it again and clears
 * movement.
 */
using UnityEngine;


namespace VALLARIA
{
    public class AI_SuperJump : EnemyAIState
    {
        int nDirection = 1;
        float fJustInCaseCountdown = 0f;
        int nFrames = 0;
        public AI_SuperJump()
        {
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // Direction codes: 2 means the facing side and -2 the opposite side. Any other value
            // is used directly as the x direction, so -1 jumps left.
            switch(Enemy.SuperJumpDirection)
            {
                case 2:
                    {
                        nDirection = Enemy.Facing.FacingSign;
                        break;
                    }

                case -2:
                    {
                        nDirection = -Enemy.Facing.FacingSign;
                        break;
                    }

                default:
                    {
                        nDirection = Enemy.SuperJumpDirection;
                        break;
                    }

            }

            Enemy.SetJumpImpulse(EnemyEnitity.enum_JumpImpulse.SuperJump);
            EnemyInput.Move(nDirection, 0);
            EnemyInput.Jump_Max();
            Enemy.SetAIChangeState(false);
            nFrames = 0;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            EnemyInput.Move(nDirection, 0);

            // The grounded check waits until the enemy's FSM has left EnemySuperJumpStart, so the
            // state cannot end before takeoff.
            if (Enemy.Fsm.IsCurrentState<EnemySuperJumpStart>())
            {
                return;
            }

            if (nFrames < 10)
            {
                nFrames++;
            }

            if (Enemy.IsGrounded)
            {
                Enemy.SetAIChangeState(true);
                Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(false);
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            EnemyInput.Move(0, 0);
            Enemy.SetAIChangeState(true);
        }
    }
}
