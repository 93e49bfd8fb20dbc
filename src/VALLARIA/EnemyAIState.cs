/*
 * Base for enemy AI states. It resolves the owning enemy, its EnemyInput and its nav-mesh agent
 * from Owner, and turns position gaps into -1/0/1 horizontal and depth inputs for EnemyInput.Move.
 * Subclasses call NavMesh_NavMeshAgentMove on each update. That call recalculates a path to a
 * point in an X band beside the target (or to an override point) and steers toward the path's next
 * corner. If path calculation fails it falls back to a supplied direct-steering function. Pit,
 * nav-mesh edge and climb-top checks can cancel an input axis before it is sent. The movement
 * routines return false once no movement is left, and callers treat that as arrival.
 */
using UnityEngine;
using UnityEngine.AI;

namespace VALLARIA
{
    public abstract class EnemyAIState : IState
    {
        /// <summary>
        /// Shared hit buffer for every raycast in this state. It holds up to 16 hits, and each cast
        /// overwrites the results of the previous one.
        /// </summary>
        RaycastHit[] PitFallRaycastResults = new RaycastHit[16];
        /// <summary>
        /// Mask of the DetectEntity and Default layers. Shift binds tighter than |, so this reads
        /// as (1 &lt;&lt; a) | (1 &lt;&lt; b).
        /// </summary>
        int PitFallRaycastLayer = 1 << LayerMask.NameToLayer("DetectEntity") | 1 << LayerMask.NameToLayer("Default");

        protected bool bNavMesh_Jumping;

        /// <summary>
        /// Enemy X and Z as recorded by the last CheckIsLastPos call. They detect an enemy that was
        /// given input but did not move.
        /// </summary>
        protected float mfLastX;
        protected float mfLastZ;

        public MonoBehaviour Owner { get; set; }
        /// <summary>
        /// Null when the owner is not an EnemyEnitity. The members below dereference it without
        /// checking, so every state here needs an enemy owner.
        /// </summary>
        protected EnemyEnitity Enemy { get { return (Owner is EnemyEnitity) ? (Owner as EnemyEnitity) : null; } }
        /// <summary>
        /// Looked up with GetComponent on each access, not cached.
        /// </summary>
        protected EnemyInput EnemyInput { get { return Owner.GetComponent<EnemyInput>(); } }
        protected EnemyNavMeshAgent NavMeshAgent { get { return Enemy.mNavMeshAgent; } }

        /// <summary>
        /// Subclasses override this to play an animation on entry. The empty default makes OnEnter
        /// stop right after clearing input.
        /// </summary>
        protected virtual string EnterAnim { get { return string.Empty; } }

        protected void DebugLog(string szDebug)
        {
            Debug.LogFormat("<color=#999900ff>EnemyAIState = </color>{0}", szDebug);
        }

        /// <summary>
        /// Every state runs this entry step: it resets the stall detector, turns off running and
        /// zeroes movement. Only states with an entry animation go on to play it, enable gravity
        /// and clear the agent's path.
        /// </summary>
        public virtual void OnEnter()
        {
            // Offsets the stored position so the first CheckIsLastPos call cannot report a stall.
            SetLastPosOnEnter(Enemy.transform.position);
            this.EnemyInput.ToggleInput(EnemyInput.typeOfInput.Run, false);
            this.EnemyInput.Move(0, 0);
            if (EnterAnim == string.Empty)
            {
                return;
            }
            Enemy.PlayAnimation(EnterAnim, 0);
            Enemy.EntityPhysics.ApplyGravity = true;
            NavMeshAgent.ResetPath();
        }
        public virtual void OnUpdate()
        { }
        public virtual void OnFixedUpdate()
        { }
        public virtual void OnExit()
        { }

        protected void ChangeState<T>(int priority = -1) where T : IState, new()
        {
            // Forwards to the enemy's state machine. The default priority of -1 is passed through
            // unchanged.
            Enemy.AI_ChangeState<T>(priority);
        }
        protected void ChangeState_NonStandard<T>(int priority = -1) where T : IState, new()
        {
            Enemy.AI_ChangeState_NonStandard<T>(priority);
        }

        protected void SetOnGroundNextState()
        {
            if(!Enemy.IsGrounded)
            {
                return;
            }
        }

        /// <summary>
        /// Casts a one-unit ray along -Z, starting half a unit in front of (Z+0.5) and below
        /// (Y-0.5) the enemy. It reports whether any hit collider carries a Climable component.
        /// </summary>
        bool CheckForClimable(float fYOffset = -0.5f)
        {
            Vector3 checkPos = Enemy.transform.position;
            checkPos.z += 0.5f;
            checkPos.y -= 0.5f;
            int maxColliders2 = Physics.RaycastNonAlloc(checkPos, new Vector3(0.0f, 0.0f, -1.0f), PitFallRaycastResults, 1.0f, PitFallRaycastLayer);
            for (int i = 0; i < maxColliders2; i++)
            {
                Climable temp_climable = PitFallRaycastResults[i].collider.GetComponent<Climable>();
                if (temp_climable != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Cancels move input that would step onto ground tagged Raycast_AIWalk. For each axis with
        /// input, it casts down from half a unit above a point ahead of the enemy (0.35 on Z, 0.5
        /// on X) and takes the highest hit. If that topmost surface has the tag, the axis is
        /// zeroed. Depth input survives only when a climbable is detected in front. The horizontal
        /// axis is cleared first, so the diagonal probe runs only if both axes survive.
        /// </summary>
        protected void CheckForPitMovement(ref int nVertical, ref int nHorizontal)
        {
            if (nVertical != 0)
            {
                Vector3 checkPos_Z = Enemy.transform.position;
                checkPos_Z.y += 0.5f;
                checkPos_Z.z += 0.35f * nVertical;

                float fMaxDistance = 1000.0f;
                int maxColliders2 = Physics.RaycastNonAlloc(checkPos_Z, Vector3.down, PitFallRaycastResults, fMaxDistance,
                     PitFallRaycastLayer);
                // float.MinValue is the most negative float, so the first hit always becomes the
                // candidate. The highest hit point is the topmost surface under the probe.
                float furthest_point = float.MinValue;
                Collider furthest_collider = null;
                for (int i = 0; i < maxColliders2; i++)
                {
                    if (PitFallRaycastResults[i].collider != null)
                    {
                        if (PitFallRaycastResults[i].point.y > furthest_point)
                        {
                            furthest_point = PitFallRaycastResults[i].point.y;
                            furthest_collider = PitFallRaycastResults[i].collider;
                        }
                    }
                }


                // Example: an enemy at z=4 moving +Z probes from z=4.35. If the highest surface
                // there is tagged and no climbable is in front, the depth input is cleared.
                if (furthest_collider != null && furthest_collider.CompareTag("Raycast_AIWalk"))
                {
                    bool bStopMovement = false;
                    if (nVertical == -1)
                    {
                        bStopMovement = !CheckForClimable(-0.5f);
                    }
                    else if (nVertical == 1)
                    {
                        bStopMovement = !CheckForClimable(0.5f);
                    }
                    if (bStopMovement)
                    {
                        nVertical = 0;
                    }
                }
            }

            if (nHorizontal != 0)
            {
                Vector3 checkPos_X = Enemy.transform.position;
                // The probe is half a unit to the side in the walk direction. A tagged top surface
                // there always clears horizontal input, with no climbable exception.
                checkPos_X.x += 0.5f * nHorizontal;
                checkPos_X.y += 0.5f;

                float fMaxDistance = 1000.0f;
                int maxColliders2 = Physics.RaycastNonAlloc(checkPos_X, Vector3.down, PitFallRaycastResults, fMaxDistance, PitFallRaycastLayer);
                float furthest_point = float.MinValue;
                Collider furthest_collider = null;
                for (int i = 0; i < maxColliders2; i++)
                {
                    if (PitFallRaycastResults[i].collider != null)
                    {
                        if (PitFallRaycastResults[i].point.y > furthest_point)
                        {
                            furthest_point = PitFallRaycastResults[i].point.y;
                            furthest_collider = PitFallRaycastResults[i].collider;
                        }
                    }
                }

                if (furthest_collider != null && furthest_collider.CompareTag("Raycast_AIWalk"))
                {
                    nHorizontal = 0;
                }
            }

            // The diagonal probe uses both offsets together. A tagged surface there, with no
            // climbable in front, clears both axes and stops the enemy.
            if (nHorizontal != 0 && nVertical != 0)
            {
                Vector3 checkPos_XZ = Enemy.transform.position;
                checkPos_XZ.x += 0.5f * nHorizontal;
                checkPos_XZ.y += 0.5f;
                checkPos_XZ.z += 0.35f * nVertical;


                float fMaxDistance = 1000.0f;
                int maxColliders2 = Physics.RaycastNonAlloc(checkPos_XZ, Vector3.down, PitFallRaycastResults, fMaxDistance,
                    PitFallRaycastLayer);
                float furthest_point = float.MinValue;
                Collider furthest_collider = null;
                for (int i = 0; i < maxColliders2; i++)
                {
                    if (PitFallRaycastResults[i].collider != null)
                    {
                        if (PitFallRaycastResults[i].point.y > furthest_point)
                        {
                            furthest_point = PitFallRaycastResults[i].point.y;
                            furthest_collider = PitFallRaycastResults[i].collider;
                        }
                    }
                }

                if (furthest_collider != null && furthest_collider.CompareTag("Raycast_AIWalk"))
                {
                    bool bStopMovement = true;
                    if (nVertical == -1)
                    {
                        bStopMovement = !CheckForClimable(-0.5f);
                    }
                    else if (nVertical == 1)
                    {
                        bStopMovement = !CheckForClimable(0.5f);
                    }
                    if (bStopMovement)
                    {
                        nVertical = 0;
                        nHorizontal = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Adapter with the MyFailedCalculatedFunction parameter list that steers from the
        /// transform's current position.
        /// </summary>
        protected bool DoInputToMoveInRange(Transform inTransform_Me, Vector3 vec3_TargetPosition, float fRangeX_Min, float fRangeX_Max, float fOffset_Z, bool bTrackZ = true, float fMoveZAwayIfCloseX=0.0f, float fMoveFarAwayFromZ=0.0f)
        {
            return DoInputToMoveInRange(inTransform_Me.position, vec3_TargetPosition,fRangeX_Min,fRangeX_Max,fOffset_Z, bTrackZ);
        }

        /// <summary>
        /// Direct steering without a path. Horizontal input pushes the enemy into [target.x+Min,
        /// target.x+Max]. Vertical input closes the Z gap, or the Y gap while climbing, once it
        /// exceeds fOffset_Z. Returns false in three cases: no input results; a non-NPC's move hits
        /// a nav-mesh edge (nothing is sent then); or the enemy has not moved since the last check.
        /// </summary>
        protected bool DoInputToMoveInRange(Vector3 vec3_MyPos, Vector3 vec3_TargetPos, float fRangeX_Min, float fRangeX_Max, float fOffset_Z, bool bTrackZ = true)
        {
            int nVerticalReturnValue = 0;
            float fTarLX = fRangeX_Min + vec3_TargetPos.x;
            float fTarRX = fRangeX_Max + vec3_TargetPos.x;
            float fMeX = vec3_MyPos.x;

            int nHorizontalReturnValue = 0;
            // Example: a target at x=10 with band -2..-1 gives 8..9. An enemy at x=5 gets +1, one
            // at 9.5 gets -1, and any X from 8 to 9 gets 0.
            if (fMeX < fTarLX)
            {
                nHorizontalReturnValue = 1;
            }
            else if (fMeX > fTarRX)
            {
                nHorizontalReturnValue = -1;
            }
            if (!Enemy.Climb.IsClimbing)
            {
                float fDist = vec3_MyPos.z - vec3_TargetPos.z;
                if (bTrackZ)
                {
                    if (fDist > fOffset_Z)
                    {
                        nVerticalReturnValue = -1;
                    }
                    else if (fDist < -fOffset_Z)
                    {
                        nVerticalReturnValue = 1;
                    }
                }
                // Only ground movement goes through the pit check; climbing input skips it.
                CheckForPitMovement(ref nVerticalReturnValue, ref nHorizontalReturnValue);
            }
            else
            {
                float fDist = vec3_MyPos.y - vec3_TargetPos.y;
                if (fDist < -fOffset_Z)
                {
                    nVerticalReturnValue = 1;
                    // Upward climb input is dropped when the enemy has reached the top of the
                    // climbable it shares with the target (see CanClimbUpTop).
                    if (!CanClimbUpTop())
                    {
                        nVerticalReturnValue = 0;
                    }
                }
                else if (fDist > fOffset_Z)
                {
                    nVerticalReturnValue = -1;
                }
            }

            if(!(Enemy is NPCEntity))
            {
                // Passing false skips the path-length shortcut, so the edge probe always runs
                // here.
                if (NavMeshRayCheckDirection(nHorizontalReturnValue, nVerticalReturnValue,false))
                {
                    return false;
                }
            }

            this.EnemyInput.Move(nHorizontalReturnValue, nVerticalReturnValue);

            if (nHorizontalReturnValue == 0 && nVerticalReturnValue == 0)
            {
                return false;
            }

            // Reaching this point means input was sent. An X/Z identical to the previous call is
            // treated as stuck.
            if (CheckIsLastPos(vec3_MyPos))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Signature of the fallback steering used when path calculation fails.
        /// DoInputToMoveInRange and DoInputToMoveInRange_Outside both match it.
        /// </summary>
        public delegate bool MyFailedCalculatedFunction(Transform inTransform_Me, Vector3 vec3_TargetPosition, float fRangeX_Min, float fRangeX_Max, float fOffset_Z, bool bTrackZ, float fMoveZAwayIfCloseX, float fMoveFarAwayFromZ);

        /// <summary>
        /// Variant that steers toward a fixed world point instead of the target band, without
        /// forcing path recalculation.
        /// </summary>
        public bool NavMesh_NavMeshAgentMove(float fRangeX_Min, float fRangeX_Max, MyFailedCalculatedFunction FailedLastCalculatedCall, bool bIncludeJump, Vector3 overridePosition)
        {
            return DoNavMesh_AgentMove(fRangeX_Min, fRangeX_Max, true, overridePosition, FailedLastCalculatedCall, bIncludeJump, false);
        }

        /// <summary>
        /// Variant that steers toward the band around Enemy._target.
        /// </summary>
        public bool NavMesh_NavMeshAgentMove(float fRangeX_Min, float fRangeX_Max, MyFailedCalculatedFunction FailedLastCalculatedCall = null, bool bIncludeJump = true, bool bForceCalculation = false)
        {
            return DoNavMesh_AgentMove(fRangeX_Min, fRangeX_Max, false, Vector3.zero, FailedLastCalculatedCall, bIncludeJump, bForceCalculation);
        }

        /// <summary>
        /// Core path-following step. It picks the band's side and recalculates the path while
        /// grounded or climbing, handing over to the fallback if calculation failed. It reacts to
        /// jump and climb areas, then turns the offset to the next corner into -1/0/1 inputs. Those
        /// pass through the arrival, pit and edge checks before being sent. Returns true while
        /// movement continues.
        /// </summary>
        private bool DoNavMesh_AgentMove(float fRangeX_Min, float fRangeX_Max,bool bOverridePos,Vector3 vec3OverridePos, MyFailedCalculatedFunction FailedLastCalculatedCall = null, bool bIncludeJump = true, bool bForceCalculation = false)
        {
            if (!bOverridePos && Enemy._target == null)
            {
                return false;
            }
            int layers = 1 << LayerMask.NameToLayer("Default");
            Vector3 currPos;
            if (!bOverridePos)
            {
                currPos = Enemy._target.transform.position;
            }
            else
            {
                currPos = vec3OverridePos;
            }
            currPos.y += 0.01f;
            Vector3 raycastTarget = currPos;
            // Probes from the target toward the band's near edge: Max for a band on the negative
            // side, Min otherwise.
            if (fRangeX_Max < 0.0f)
            {
                raycastTarget.x += fRangeX_Max;
            }
            else
            {
                raycastTarget.x += fRangeX_Min;
            }
            RaycastHit hit;
            // A Default-layer obstacle on that side mirrors the band to the other side of the
            // target. For example, -2..-1 becomes 1..2, with the swap keeping Min the smaller
            // value.
            if (Physics.Linecast(currPos, raycastTarget, out hit, layers))
            {
                fRangeX_Min *= -1.0f;
                fRangeX_Max *= -1.0f;
                float fTempSwitch = fRangeX_Min;
                fRangeX_Min = fRangeX_Max;
                fRangeX_Max = fTempSwitch;
            }

            bool bIgnoreJump = false;
            // Enemies of this class never jump: path calculation excludes jumps, and Jump areas
            // trigger nothing.
            if(Enemy.ClassType == CombatEnitityMainManager.EnemyClassType.ZombieSchoolBoy)
            {
                bIgnoreJump = true;
                bIncludeJump = false;
            }
            // While airborne no new path is calculated, so the success check and corners below
            // come from the last calculation.
            if (Enemy.IsGrounded || Enemy.Climb.IsClimbing)
            {
                if (!bOverridePos)
                {
                    NavMeshAgent.CalculatePath(GetDestinationOfNavmeshFromTarget(fRangeX_Min, fRangeX_Max), bIncludeJump, true,bForceCalculation);
                }
                else
                {
                    NavMeshAgent.CalculatePath(vec3OverridePos, bIncludeJump, true, bForceCalculation);
                }
            }

            bool bInvokeFailFunct = false;
            // The fallback runs only when a failed calculation happened on the ground or in the
            // EnemyClimb state and a fallback was supplied. Otherwise steering follows the agent's
            // existing corners.
            if(!NavMeshAgent.IsLastCalculationSuccessful)
            {
                bool bOnGroundOrClimbing = false;
                if (Enemy.IsGrounded)
                {
                    bOnGroundOrClimbing = true;
                }
                else if(Enemy.Fsm.IsCurrentState<EnemyClimb>())
                {
                    bOnGroundOrClimbing = true;
                }
                if(bOnGroundOrClimbing && FailedLastCalculatedCall != null)
                {
                    bInvokeFailFunct = true;
                }
            }
            else if(ScreenLock.Instance != null && !ScreenLock.Instance.IsInsideScreenlock(Enemy.transform.position))
            {
            }

            if(bInvokeFailFunct)
            {
                if (!bOverridePos)
                {
                    // The fallback gets a 0.2 depth tolerance with depth tracking on. For
                    // DoInputToMoveInRange_Outside, the last two arguments make it step aside in
                    // depth only within 1.0 of the target's Z. The fallback's result becomes this
                    // call's result.
                    return FailedLastCalculatedCall(Enemy.transform, Enemy._target.transform.position, fRangeX_Min,
                        fRangeX_Max, 0.2f, true, 0.0f, 1.0f);
                }
                else
                {
                    return FailedLastCalculatedCall(Enemy.transform, vec3OverridePos, fRangeX_Min,
                       fRangeX_Max, 0.2f, true, 0.0f, 1.0f);
                }
            }

            int nNewArea = -1;
            // When the agent reports entering a new nav-mesh area, a Jump area starts a navigation
            // jump through Jump_Max and a Climb area resets the agent's timer.
            if(NavMeshAgent.DoWeSwitchLocation(out nNewArea))
            {
                if(nNewArea == NavMesh.GetAreaFromName("Jump"))
                {
                    if(!bIgnoreJump)
                    {
                        Enemy.SetJumpImpulse(EnemyEnitity.enum_JumpImpulse.Navigation);
                        this.EnemyInput.Jump_Max();
                    }
                }
                else if(nNewArea == NavMesh.GetAreaFromName("Climb"))
                {
                    NavMeshAgent.ResetTimer();
                }
            }

            // The direction to the next path corner decides the inputs, with a 0.1 dead zone on X
            // and 0.01 on Y and Z.
            Vector3 nextcorner = NavMeshAgent.GetNextCorner();
            Vector3 vec3Return = nextcorner - Enemy.transform.position;

            float fMinX = vec3Return.x;
            float fMinZ = vec3Return.z;
            float fMinY = vec3Return.y;

            int nHorizontalReturnValue = 0;
            int nVerticalReturnValue = 0;

            // Example: a corner 0.3 to the right and 0.005 deeper gives horizontal +1 and no depth
            // input.
            float fLimitX = 0.1f;
            if (fMinX > fLimitX)
            {
                nHorizontalReturnValue = 1;
            }
            else if (fMinX < -fLimitX)
            {
                nHorizontalReturnValue = -1;
            }

            float fLimitY = 0.01f;
            float fLimitZ = 0.01f;


            if (!Enemy.Climb.IsClimbing)
            {
                if (fMinZ > fLimitZ)
                {
                    nVerticalReturnValue = 1;
                }
                else if (fMinZ < -fLimitZ)
                {
                    nVerticalReturnValue = -1;
                }
                // The pit check is skipped while touching a climb surface, so the enemy can walk
                // up to it.
                if (!Enemy.Climb.TouchingClimbSurface)
                {
                    CheckForPitMovement(ref nVerticalReturnValue, ref nHorizontalReturnValue);
                }
                else
                {
                    // When airborne against a climb surface with no depth input, it presses up if
                    // the corner is level with the enemy or above it.
                    if (!Enemy.IsGrounded && nVerticalReturnValue == 0)
                    {
                        if(nextcorner.y>= Enemy.transform.position.y)
                        {
                            nVerticalReturnValue = 1;
                        }
                    }
                }
            }
            else
            {
                if (fMinY > fLimitY)
                {
                    nVerticalReturnValue = 1;
                    if (!CanClimbUpTop())
                    {
                        nVerticalReturnValue = 0;
                    }
                }
                else if (fMinY < -fLimitY || fMinZ < -fLimitZ)
                {
                    nVerticalReturnValue = -1;
                }
            }

            // On the final leg (two corners or fewer), an axis within 0.05 of the destination is
            // released. Z and Y must both be close to release the vertical input.
            if (NavMeshAgent.GetPath().Length <= 2)
            {
                Vector3 check = Enemy.transform.position - NavMeshAgent.GetDestination();
                if (Mathf.Abs(check.z) < 0.05f && Mathf.Abs(check.y) < 0.05f)
                {
                    nVerticalReturnValue = 0;
                }
                if (Mathf.Abs(check.x) < 0.05f)
                {
                    nHorizontalReturnValue = 0;
                }
            }

            // The same 0.05 release is applied against the next corner. Because of the else, X is
            // released only when depth and height are not both already close.
            Vector3 ABSNext = Enemy.transform.position - nextcorner;
            if (Mathf.Abs(ABSNext.z) < 0.05f && Mathf.Abs(ABSNext.y) < 0.05f)
            {
                nVerticalReturnValue = 0;
            }else if(Mathf.Abs(ABSNext.x) < 0.05f)
            {
                nHorizontalReturnValue = 0;
            }

            // Edge probes act only when the path has two corners or fewer (see
            // NavMeshRayCheckDirection). If the combined move is blocked, it drops the horizontal
            // axis when that alone is blocked, else the vertical axis when that alone is blocked.
            // Otherwise both axes stay.
            if (NavMeshRayCheckDirection(nHorizontalReturnValue, nVerticalReturnValue))
            {
                if (nHorizontalReturnValue != 0 && NavMeshRayCheckDirection(nHorizontalReturnValue, 0))
                {
                    nHorizontalReturnValue = 0;
                }
                else if (nVerticalReturnValue != 0 && NavMeshRayCheckDirection(0, nVerticalReturnValue))
                {
                    nVerticalReturnValue = 0;
                }
            }

            this.EnemyInput.Move(nHorizontalReturnValue, nVerticalReturnValue);

            // No input left counts as arrival.
            if (nVerticalReturnValue == 0 && nHorizontalReturnValue == 0)
            {
                return false;
            }

            if (NavMeshAgent.AreWeInJumpArea())
            {
            }
            // Input has already been sent this frame, but AtDestination(0.1f) still ends movement.
            if (NavMeshAgent.AtDestination(0.1f))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reused result storage for the method below; each call overwrites it before returning a
        /// copy.
        /// </summary>
        private Vector3 GetDestinationOfNavmeshFromTarget_vec3Return = new Vector3();
        /// <summary>
        /// Takes vec3Position's Y and Z, and the enemy's X clamped into the band around
        /// vec3Position's X. A nav-mesh raycast runs from beside the target toward that point; if
        /// it hits an edge, the hit position is returned instead. Enemy._target must be set.
        /// </summary>
        protected Vector3 GetDestinationOfNavmeshFromTarget(float fRangeX_Min, float fRangeX_Max, Vector3 vec3Position)
        {
            GetDestinationOfNavmeshFromTarget_vec3Return.x = 0.0f;
            GetDestinationOfNavmeshFromTarget_vec3Return.y = 0.0f;
            GetDestinationOfNavmeshFromTarget_vec3Return.z = 0.0f;
            Vector3 position = Enemy.transform.position;
            Vector3 vector = vec3Position;
            GetDestinationOfNavmeshFromTarget_vec3Return = vector;

            // Example: point x=10 with band 1..2. An enemy at x=15 gets 12, one at 11.5 keeps
            // 11.5, and one at 3 gets 11.
            if (position.x <= GetDestinationOfNavmeshFromTarget_vec3Return.x + fRangeX_Min)
            {
                GetDestinationOfNavmeshFromTarget_vec3Return.x = GetDestinationOfNavmeshFromTarget_vec3Return.x + fRangeX_Min;
            }
            else if (position.x >= GetDestinationOfNavmeshFromTarget_vec3Return.x + fRangeX_Max)
            {
                GetDestinationOfNavmeshFromTarget_vec3Return.x = GetDestinationOfNavmeshFromTarget_vec3Return.x + fRangeX_Max;
            }
            else
            {
                GetDestinationOfNavmeshFromTarget_vec3Return.x = position.x;
            }
            NavMeshHit navMeshHit;
            Vector3 position2 = Enemy._target.transform.position;
            float fRaycastCorrection = 0.51f;

            if(!Enemy._target.Fsm.IsCurrentState<PlayerClimb>())
            {
                fRaycastCorrection = 0.05f;
            }

            // The raycast starts at the target's own position, shifted toward the destination on
            // X: by 0.51 while the target is in PlayerClimb, otherwise by 0.05.
            if (position2.x < GetDestinationOfNavmeshFromTarget_vec3Return.x)
            {
                position2.x += fRaycastCorrection;
            }
            else
            {
                position2.x -= fRaycastCorrection;
            }
            if (NavMesh.Raycast(position2, GetDestinationOfNavmeshFromTarget_vec3Return, out navMeshHit, NavMesh.AllAreas))
            {
                GetDestinationOfNavmeshFromTarget_vec3Return = navMeshHit.position;
            }
            return GetDestinationOfNavmeshFromTarget_vec3Return;
        }

        protected Vector3 GetDestinationOfNavmeshFromTarget(float fRangeX_Min, float fRangeX_Max)
        {
            // With no target, the destination is simply where the enemy already stands.
            if (Enemy._target == null)
            {
                return Enemy.transform.position;
            }
            return GetDestinationOfNavmeshFromTarget(fRangeX_Min, fRangeX_Max, Enemy._target.transform.position);
        }

        /// <summary>
        /// Direct steering like DoInputToMoveInRange, without the nav-mesh edge check, plus a depth
        /// step-aside. While walking toward a band beyond the target in the walk direction and
        /// still short of it by more than fMoveZAwayIfCloseX, the enemy holds its depth instead of
        /// lining up on Z. Within fMoveFarAwayFromZ of the target's depth, it moves away. With
        /// bTrackZ false there is no vertical input and no pit check.
        /// </summary>
        protected bool DoInputToMoveInRange_Outside(Transform inTransform_Me, Vector3 vec3_TargetPosition, float fRangeX_Min, float fRangeX_Max, float fOffset_Z, bool bTrackZ=true,float fMoveZAwayIfCloseX=0.0f, float fMoveFarAwayFromZ=1.0f)
        {
            int nVerticalReturnValue = 0;
            float fTarLX = fRangeX_Min + vec3_TargetPosition.x;
            float fTarRX = fRangeX_Max + vec3_TargetPosition.x;
            float fMeX = inTransform_Me.position.x;

            int nHorizontalReturnValue = 0;
            if (fMeX < fTarLX)
            {
                nHorizontalReturnValue = 1;
            }
            else if (fMeX > fTarRX)
            {
                nHorizontalReturnValue = -1;
            }

            {
                float fDist = inTransform_Me.position.z - vec3_TargetPosition.z;
                float fHeightDist = inTransform_Me.position.y - vec3_TargetPosition.y;
                if (bTrackZ)
                {
                    bool bMoveForwardTowardsZ = false;
                    if (nHorizontalReturnValue == 1)
                    {
                        float fZMoveClose = fTarLX - fMoveZAwayIfCloseX;
                        // Example: a target at x=10, z=0 with band 1..2 and fMoveFarAwayFromZ 1.
                        // An enemy at x=5, z=0.4 is left of 11 and the band is right of the
                        // target. It gets horizontal +1 and vertical +1, moving off the target's
                        // line.
                        if (inTransform_Me.position.x < fZMoveClose && fTarLX > vec3_TargetPosition.x)
                        {
                            bMoveForwardTowardsZ = true;
                            if (Mathf.Abs(fDist) < fMoveFarAwayFromZ)
                            {
                                if (fDist < 0.0f)
                                {
                                    nVerticalReturnValue = -1;
                                }
                                else
                                {
                                    nVerticalReturnValue = 1;
                                }
                            }
                        }
                    }
                    else if (nHorizontalReturnValue == -1)
                    {
                        float fZMoveClose = fTarRX + fMoveZAwayIfCloseX;
                        if (inTransform_Me.position.x > fZMoveClose && fTarRX < vec3_TargetPosition.x)
                        {
                            bMoveForwardTowardsZ = true;
                            if (Mathf.Abs(fDist) < fMoveFarAwayFromZ)
                            {
                                if (fDist < 0.0f)
                                {
                                    nVerticalReturnValue = -1;
                                }
                                else
                                {
                                    nVerticalReturnValue = 1;
                                }
                            }
                        }
                    }



                    if (!Enemy.Climb.IsClimbing)
                    {
                        if(!bMoveForwardTowardsZ)
                        {
                            if (fDist > fOffset_Z)
                            {
                                nVerticalReturnValue = -1;
                            }
                            else if (fDist < -fOffset_Z)
                            {
                                nVerticalReturnValue = 1;
                            }
                        }
                        CheckForPitMovement(ref nVerticalReturnValue, ref nHorizontalReturnValue);
                    }
                    else
                    {
                        if(!bMoveForwardTowardsZ)
                        {
                            // While climbing, the height gap replaces the depth gap, with the same
                            // top-of-climbable limit on upward input.
                            if (fHeightDist > fOffset_Z)
                            {
                                nVerticalReturnValue = -1;
                            }
                            else if (fHeightDist < -fOffset_Z)
                            {
                                nVerticalReturnValue = 1;
                                if (!CanClimbUpTop())
                                {
                                    nVerticalReturnValue = 0;
                                }
                            }
                        }
                    }

                }
            }

            // Input is sent before the result is decided, so a false return can still leave a move
            // applied this frame.
            this.EnemyInput.Move(nHorizontalReturnValue, nVerticalReturnValue);

            if (nHorizontalReturnValue == 0 && nVerticalReturnValue == 0)
            {
                return false;
            }

            if (CheckIsLastPos(inTransform_Me.position))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Steers straight toward a point with separate X and Z tolerances (Y while climbing), with
        /// no band and no nav-mesh edge check. Input is sent before the stall check. Returns false
        /// when no input results or currLocation matches the last checked position.
        /// </summary>
        protected bool DoInputToMoveToLocation(Vector3 currLocation, Vector3 targetLocation, float fOffset_X, float fOffset_Z)
        {
            int nHorizontalReturnValue = 0;
            int nVerticalReturnValue = 0;

            Vector3 vecDifference = currLocation - targetLocation;
            // Example: with fOffset_X 0.1, a current x of 4 and a target x of 5 give a difference
            // of -1, so horizontal +1.
            if(vecDifference.x < -fOffset_X)
            {
                nHorizontalReturnValue = 1;
            }
            else if(vecDifference.x > fOffset_X)
            {
                nHorizontalReturnValue = -1;
            }
            if (!Enemy.Climb.IsClimbing)
            {
                if (vecDifference.z < -fOffset_Z)
                {
                    nVerticalReturnValue = 1;
                }
                else if (vecDifference.z > fOffset_Z)
                {
                    nVerticalReturnValue = -1;
                }
                CheckForPitMovement(ref nVerticalReturnValue, ref nHorizontalReturnValue);
            }
            else
            {
                if (vecDifference.y < -fOffset_Z)
                {
                    nVerticalReturnValue = 1;
                    if (!CanClimbUpTop())
                    {
                        nVerticalReturnValue = 0;
                    }
                }
                else if (vecDifference.y > fOffset_Z)
                {
                    nVerticalReturnValue = -1;
                }
            }

            this.EnemyInput.Move(nHorizontalReturnValue, nVerticalReturnValue);

            bool bReturnWalkablePt = !(nHorizontalReturnValue == 0 && nVerticalReturnValue == 0);

            if (CheckIsLastPos(currLocation))
            {
                bReturnWalkablePt = false;
            }

            return bReturnWalkablePt;
        }

        /// <summary>
        /// Stores a position one unit off on both X and Z, so the next CheckIsLastPos sees a change
        /// even if the enemy has not moved.
        /// </summary>
        protected void SetLastPosOnEnter(Vector3 inPos)
        {
            mfLastX = inPos.x - 1.0f;
            mfLastZ = inPos.z - 1.0f;
        }

        /// <summary>
        /// Exact float comparison of X and Z with the previous call; on any change it records the
        /// new position. Y is not compared, so movement only in height counts as no movement.
        /// </summary>
        protected bool CheckIsLastPos(Vector3 inPos)
        {
            if(mfLastX == inPos.x && mfLastZ == inPos.z)
            {
                return true;
            }
            mfLastX = inPos.x;
            mfLastZ = inPos.z;
            return false;
        }

        /// <summary>
        /// Reports whether a short nav-mesh raycast in the input direction hits an edge: 0.5 on X
        /// and 0.2 on Z, or 0.1 each for NPCs. With the flag set, paths of more than two corners
        /// skip the probe and report clear.
        /// </summary>
        protected bool NavMeshRayCheckDirection(int nHorizontal, int nVertical, bool CheckForStrightLineOnNavmesh = true)
        {
            if (CheckForStrightLineOnNavmesh && NavMeshAgent.GetPath().Length > 2)
            {
                return false;
            }

            Vector3 final_target;

            float fDistX = 0.5f;
            float fDistZ = 0.2f;
            if((Enemy is NPCEntity))
            {
                fDistX = 0.1f;
                fDistZ = 0.1f;
            }
            NavMeshHit potential_ArrivePostions;
            if (nHorizontal != 0)
            {
                final_target = Enemy.transform.position;
                final_target.x += fDistX * nHorizontal;
                if (NavMesh.Raycast(Enemy.transform.position, final_target, out potential_ArrivePostions, NavMesh.AllAreas))
                {
                    // A hit whose normal points exactly along Z is an edge parallel to horizontal
                    // motion. It is ignored so the enemy can slide along it; the depth probe below
                    // treats X normals the same way.
                    if (potential_ArrivePostions.normal.z != 1.0f)
                    {
                        if (potential_ArrivePostions.normal.z != -1.0f)
                        {
                            return true;
                        }
                    }
                }
            }

            if (nVertical != 0)
            {
                final_target = Enemy.transform.position;
                final_target.z += fDistZ * nVertical;
                if (NavMesh.Raycast(Enemy.transform.position, final_target, out potential_ArrivePostions, NavMesh.AllAreas))
                {
                    if (potential_ArrivePostions.normal.x != 1.0f)
                    {
                        if (potential_ArrivePostions.normal.x != -1.0f)
                        {
                            return true;
                        }
                    }
                }
            }

            if (nVertical != 0 && nHorizontal != 0)
            {
                final_target = Enemy.transform.position;
                final_target.x += fDistX * nHorizontal;
                final_target.z += fDistZ * nVertical;
                // The diagonal probe counts any hit, whatever its normal.
                if (NavMesh.Raycast(Enemy.transform.position, final_target, out potential_ArrivePostions, NavMesh.AllAreas))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false only when the enemy and its target are both climbing the same climbable
        /// and the enemy is near its top. Near the top means its Y plus ClimbTopOffset is at least
        /// ClimableHeight() minus 0.15. Every other case allows upward input, including having no
        /// target.
        /// </summary>
        protected bool CanClimbUpTop()
        {
            if (Enemy._target == null)
            {
                return true;
            }

            Climable Climable_Me = Enemy.Climb.CurrentClimable;
            Climable Climable_Target = Enemy._target.Climb.CurrentClimable;

            if (Climable_Me == null || Climable_Target == null)
            {
                return true;
            }

            if (!Enemy.Climb.IsClimbing)
            {
                return true;
            }

            if (!Enemy._target.Climb.IsClimbing)
            {
                return true;
            }

            float fOffset = 0.15f;
            if (Climable_Me == Climable_Target)
            {
                // Example: height 5 and offset 0.3. At y 4.6 the sum is 4.9, which is at least
                // 4.85, so upward input is refused.
                if (Enemy.transform.position.y + Enemy.Climb.ClimbTopOffset >= Enemy.Climb.ClimableHeight() - fOffset)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
