/*
 * Three AI states run the enemy through a rock-throwing cycle. They wait in place until the debris
 * controller reports a pickup location, then walk or super-jump to the nearest one and press the
 * pickup input. Once carrying, they face the throw target and press the throw input. Control moves
 * from going to holding when the enemy's own state machine enters a carry state, and from holding
 * back to going when nothing is carried, no throw is playing and stamina remains. Going falls back
 * to AI_Idle when no location exists and nothing is carried. Timers count down by Time.deltaTime
 * in each OnUpdate, and states that clear _AlwaysFaceTarget on enter set it back on exit.
 */
using UnityEngine;

namespace VALLARIA
{
    //Wait Until Rocks Have Been Placed
    public class AI_Abobo_WaitUntilRocks : AboboAIState
    {
        public override void OnUpdate()
        {
            base.OnUpdate();

            // Movement is zeroed every frame while polling, so the enemy stands still until a
            // location appears.
            EnemyInput.Move(0, 0);

            Transform mToGo_pickupTransform = Enemy.m_DebrisController.GetClosestLocation(Enemy.transform.position);

            if (mToGo_pickupTransform != null)
            {
                ChangeState_NonStandard<AI_Abobo_GoToRock>(999);
            }
        }
    }

    public class AI_Abobo_GoToRock : AboboAIState
    {
        /// <summary>
        /// Seconds left before force attacks are re-enabled; OnEnter resets it to one each time the
        /// state starts.
        /// </summary>
        float m_fWaitUntilCounterAttack = 1.0f;
        float m_fWaitToRetest;
        bool mOnFirstUpdate;

        /// <summary>
        /// Cooldown between pickup presses, set to one second after a press and counted down in
        /// OnUpdate_05.
        /// </summary>
        float fTimeSinceLastPressdown = 0;
        InteractableEntityCollider mInteractableEntityCollider;
        /// <summary>
        /// Facing sign recorded at the pickup press and reapplied by OnUpdate_02 during the pickup
        /// animation; it stays zero until the first press.
        /// </summary>
        int nDirectionToFace;

        public override void OnEnter()
        {
            base.OnEnter();
            fTimeSinceLastPressdown = 0;
            Enemy._AlwaysFaceTarget = false;
            mInteractableEntityCollider = Enemy.GetComponentInChildren<InteractableEntityCollider>();
            // Turned off again in OnExit, so it only applies while this state runs.
            Enemy.SetCounterAttackForWalkingTowardsRock(true);

            EnemyInput.Move(0, 0);

            m_fWaitUntilCounterAttack = 1.0f;
            Enemy.bCanUseForceAttack = false;

            Transform mToGo_pickupTransform = Enemy.m_DebrisController.GetClosestLocation(Enemy.transform.position);

            if (mToGo_pickupTransform != null)
            {
                // The path is computed once on entry; movement toward the location each frame is
                // handled in OnUpdate_05.
                NavMeshAgent.CalculatePath(mToGo_pickupTransform.position, false, true);
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Runs before the early-return chain, so the counter-attack timer keeps advancing even
            // in frames where a later step stops the update.
            OnUpdate_01();
            Transform mToGo_pickupTransform = Enemy.m_DebrisController.GetClosestLocation(Enemy.transform.position);

            // Each step returns false once it has acted, which skips the steps after it for this
            // frame.
            if (OnUpdate_02() == false) return;
            if (OnUpdate_03(mToGo_pickupTransform) == false) return;
            if (OnUpdate_04(mToGo_pickupTransform) == false) return;
            if (OnUpdate_05(mToGo_pickupTransform) == false) return;
        }

        void OnUpdate_01()
        {
            // For example, at a deltaTime of 0.016 the one-second wait reaches zero after 63
            // frames.
            if (Enemy.bCanUseForceAttack == false)
            {
                m_fWaitUntilCounterAttack -= Time.deltaTime;

                if(m_fWaitUntilCounterAttack <= 0.0f)
                {
                    Enemy.bCanUseForceAttack = true;
                }
            }
            
        }

        bool OnUpdate_02()
        {
            if (Enemy.Fsm.IsCurrentState<EnemyObjectCarryIdle>() ||
                Enemy.Fsm.IsCurrentState<EnemyObjectCarryWalk>())
            {
                ChangeState_NonStandard<AI_Abobo_HoldingRockReadyToThrow>(-1);
                return false;
            }
            else if (Enemy.Fsm.IsCurrentState<EnemyPickupObject>())
            {
                // Holds the facing chosen at the pickup press while the pickup plays, without
                // moving.
                Enemy.Facing.SetFacingFromSign(nDirectionToFace);
                return false;
            }

            return true;
        }

        bool OnUpdate_03(Transform mTransformToGoto)
        {
            // Carrying with no location does not leave the state; OnUpdate_04 then does nothing
            // and OnUpdate_05 returns immediately.
            if (mTransformToGoto == null && Enemy.IsCarryingPickupObject() == false)
            {
                Enemy.TurnOffWorldBreaker_Operating();
                Enemy.SetAIChangeState(true);
                ChangeState<AI_Idle>(-1);
                return false;
            }

            return true;
        }

        bool OnUpdate_04(Transform mTransformToGoto)
        {
            //This is used to check if we are away from the rock

            float fDistanceMaxForJump_X = Enemy._SuperJumpToRock_HowFarJumpMin_X;
            float fDistanceMaxForJump_Z = Enemy._SuperJumpToRock_HowFarJumpMin_Z;

            if (mTransformToGoto != null)
            {
                float fDistanceX = Mathf.Abs(mTransformToGoto.position.x - Enemy.transform.position.x);
                float fDistanceZ = Mathf.Abs(mTransformToGoto.position.z - Enemy.transform.position.z);

                // Either axis alone can trigger the jump: with an X minimum of 4, an X gap of 5
                // jumps even when the Z gap is zero.
                if (fDistanceX >= fDistanceMaxForJump_X ||
                    fDistanceZ >= fDistanceMaxForJump_Z)
                {
                    if (Enemy.Fsm.IsCurrentState<EnemyIdle>() ||
                        Enemy.Fsm.IsCurrentState<EnemyWalk>())
                    {
						// The jump is held back while any phase-change state is current or queued
						// next.
						if (Enemy.Fsm.IsCurrentState<Abobo_PhaseChange>() == false &&
							Enemy.Fsm.IsNextState<Abobo_PhaseChange>() == false &&
							Enemy.Fsm.IsCurrentState<Abobo_PhaseChangeWait>() == false &&
							Enemy.Fsm.IsNextState<Abobo_PhaseChangeWait>() == false &&
							Enemy.Fsm.IsCurrentState<Abobo_PhaseChangeEnd>() == false &&
							Enemy.Fsm.IsNextState<Abobo_PhaseChangeEnd>() == false)
						{
							Enemy.ChangeState<Abobo_SuperJumpToRock>(-1);
							return false;
						}
                    }
                }
            }

            return true;
        }

        bool OnUpdate_05(Transform mTransformToGoto)
        {
            if (mTransformToGoto == null) return false;

            bool result = true;

            result = NavMesh_NavMeshAgentMove(-0.4f, 0.4f, DoInputToMoveInRange_Outside, true, mTransformToGoto.position);

            fTimeSinceLastPressdown -= Time.deltaTime;

            // A false result from the move helper leads to the close-range checks below.
            if (result == false)
            {
                Vector3 v_difference = mTransformToGoto.position - Enemy.transform.position;

                // Only X and Z are compared, so height is ignored; an offset of 0.3 and -0.4
                // counts as arrived, while 0.6 on either axis falls through to OnUpdate_07.
                if (Mathf.Abs(v_difference.x) <= 0.50f && Mathf.Abs(v_difference.z) <= 0.50f)
                {
                    OnUpdate_06(mTransformToGoto);
                }
                else
                {
                    OnUpdate_07();
                }
            }

            return true;
        }

        bool OnUpdate_06(Transform mTransformToGoto)
        {
            // Presses only when the child collider has something staying in it and the cooldown
            // has run out.
            if (mInteractableEntityCollider.Stays.Count > 0 &&
                fTimeSinceLastPressdown <= 0)
            {
                // A location named "RightSide" gives sign -1 and faces left; every other name
                // faces right.
                if (mTransformToGoto.name == "RightSide")
                {
                    nDirectionToFace = -1;
                    Enemy.Facing.FaceLeft();
                }
                else
                {
                    nDirectionToFace = 1;
                    Enemy.Facing.FaceRight();
                }

                EnemyInput.DoInput(EnemyInput.typeOfInput.Quick);

                fTimeSinceLastPressdown = 1;
            }

            return true;
        }

        bool OnUpdate_07()
        {
            int nSignMove_X = 0;
            int nSignMove_Z = 0;

            // X steers toward zero: at x = 3 the input is -1, and at x = 0 or below it is +1.
            if (Enemy.transform.position.x > 0)
            {
                nSignMove_X = -1;
            }
            else
            {
                nSignMove_X = 1;
            }

            // Z steers toward -2: below it the input is +1, and at or above it the input is -1.
            if (Enemy.transform.position.z < -2)
            {
                nSignMove_Z = 1;
            }
            else
            {
                nSignMove_Z = -1;
            }

            EnemyInput.Move(nSignMove_X, nSignMove_Z);

            return true;
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy.SetCounterAttackForWalkingTowardsRock(false);

            EnemyInput.Move(0, 0);

            Enemy._AlwaysFaceTarget = true;

            // Re-enabled on exit even if the counter-attack timer never ran out.
            Enemy.bCanUseForceAttack = true;
        }
    }

    public class AI_Abobo_HoldingRockReadyToThrow : AboboAIState
    {
        /// <summary>
        /// Starts at zero on entry, so the throw input can be pressed on the first update while
        /// carrying.
        /// </summary>
        float fTimeSinceLastPressdown = 0;
        Transform transformTarget;

        public override void OnEnter()
        {
            base.OnEnter();
            fTimeSinceLastPressdown = 0;
            Enemy._AlwaysFaceTarget = false;
            Enemy.TurnOnPickupAlert();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            fTimeSinceLastPressdown -= Time.deltaTime;
            Enemy.SetFacingBaseOnRockThrowTarget();

            if (Enemy.IsCarryingPickupObject())
            {
                Enemy.SetFacingFromTarget();

                if (fTimeSinceLastPressdown <= 0)
                {
                    EnemyInput.DoInput(EnemyInput.typeOfInput.Heavy);
                }
            }
            else if(Enemy.Fsm.IsCurrentState<EnemyObjectThrow>() == false && Enemy.Stamina > 0)
            {
                ChangeState_NonStandard<AI_Abobo_GoToRock>(-1);
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Enemy._AlwaysFaceTarget = true;
        }
    }
}
