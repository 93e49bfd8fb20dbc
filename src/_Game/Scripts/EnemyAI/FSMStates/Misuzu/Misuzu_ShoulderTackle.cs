/*
 * Runs the shoulder tackle as states: an optional taunt, a start that fixes the run direction, a
 * running chase of a player along x with z steering, a turn, and the pillar-collision path of
 * knockdown, bounce, lying dizzy and getting up. A ground-hit state covers being struck while
 * lying. Progress is shared through entity fields: mnDirectionToChase_SholderTackle,
 * mPlayerToChaseDuringTackle filled by Tackle_FindTarget, mfTackle_LieDownTime_Countdown and
 * _CanNotGetHit. Running swaps WalkSpeed for RunSpeed and puts it back on exit, and the lying and
 * hit states raise invincibility when Tackle_GetHitTooMuch is true and clear only what they
 * raised.
 */
using System;
using UnityEngine;

namespace VALLARIA
{
    public class Misuzu_ShoulderTackle_TauntAtStart : MisuzuState
    {
        protected override string EnterAnim { get { return Enemy.ClassName + "Taunt"; } }

        #region Event Handling

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished()) { return; }
            this.ChangeState<Misuzu_ShoulderTackle_Start>(100);
        }

        #endregion
    }

    public class Misuzu_ShoulderTackle_Start : MisuzuState
    {
        protected override string EnterAnim { get { return "MisuzuTackleStart"; } }

        #region State

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.antiInfinite.Reset();

            // A direction is chosen only when none is stored, and a nonzero stored value is reused
            // as is; a target to the right or at the same x gives 1, to the left gives -1.
            if (Enemy.mnDirectionToChase_SholderTackle == 0)
            {
                float fDirection = Enemy._target.transform.position.x - Enemy.transform.position.x;
                if (fDirection >= 0)
                {
                    Enemy.mnDirectionToChase_SholderTackle = 1;
                }
                else
                {
                    Enemy.mnDirectionToChase_SholderTackle = -1;
                }
            }

            int nDirection = Enemy.mnDirectionToChase_SholderTackle;
            Enemy.Facing.SetFacingFromSign(nDirection);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (Enemy.IsAnimFinished()) { this.ChangeState<Misuzu_ShoulderTackle_Running>(); }
        }

        #endregion
    }

    public class Misuzu_ShoulderTackle_Running : MisuzuState
    {
        protected override string EnterAnim { get { return "MisuzuTackleLoop"; } }

        int nDirection;

        Player _PreviouseChasingPlayer = null;
        Player _CurrentChasingPlayer = null;
        float fSpeed = 5f;
        float fOldSpeed = 1f;
        float fTargetBehindCountdown = 1f;
        float fTargetBehindTime = 1;
        float _Timer_DoNotMoveZCountDown = 1f;
        float _Timer_DoNotMoveZInital = 1f;
        float fOffsetZChase = 0.25f;

        #region State

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.antiInfinite.Reset();
            // Set variable
            fTargetBehindTime = Enemy._sholdertackle_fTargetBehindTime;
            _Timer_DoNotMoveZInital = Enemy._sholdertackle_DoNotMoveZInital;
            // Facing
            nDirection = Enemy.mnDirectionToChase_SholderTackle;
            Enemy.Facing.SetFacingFromSign(nDirection);
            // Move
            Enemy.EnableGroundControl();
            // Run speed is applied through WalkSpeed, and OnExit restores the old value whichever
            // way the state is left.
            fOldSpeed = Enemy.WalkSpeed;
            Enemy.WalkSpeed = Enemy.RunSpeed;

            // Find a player at front of this boss to chase
            Enemy.Tackle_FindTarget();

            Enemy.PlaySpecialMoveVO(MisuzuEntity.VO_meteor.tackle);
            // Set time
            _Timer_DoNotMoveZCountDown = 0f;

            // Clearing both players makes the first target found count as a fresh pick rather than
            // a switch, and with the hold timer at 0, z steering is active at once.
            _PreviouseChasingPlayer = null;
            _CurrentChasingPlayer = null;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // The target is searched again every frame, so the chased player can change mid-run.
            Enemy.Tackle_FindTarget();
            Player playerTochase = Enemy.mPlayerToChaseDuringTackle;

            // Only a change away from a non-null player restarts the z hold; the first pick from
            // null does not.
            if (_CurrentChasingPlayer != playerTochase)
            {
                _PreviouseChasingPlayer = _CurrentChasingPlayer;
                _CurrentChasingPlayer = playerTochase;

                // PLAYER WHO IS BEING CHASED HAS CHANGED
                if (_PreviouseChasingPlayer != null)
                {
                    // DO A Z MOVE CHECK, don't move along Z axis for the first few seconds when a player change

                    _Timer_DoNotMoveZCountDown = _Timer_DoNotMoveZInital;
                }
            }


            // With no player to chase, the tackle ends in a taunt.
            if (playerTochase == null)
            {
                this.ChangeState<Misuzu_Taunt>(100);
                return;
            }

            Transform trans = Enemy.mPlayerToChaseDuringTackle.transform;

            float fDirection = trans.position.x - Enemy.transform.position.x;
            int nMoveVertical = 0;

            // The target counts as ahead only when it is strictly on the running side; an equal x
            // counts as behind and runs the turn countdown.
            if ((fDirection > 0 && nDirection > 0)
                || (fDirection < 0 && nDirection < 0))
            {
                // Seeing the target ahead refills the behind countdown, so a turn needs the target
                // to stay behind for the whole time without a break, e.g. one continuous second
                // for a time of 1; OnEnter does not refill it.
                fTargetBehindCountdown = fTargetBehindTime;

                // Do Z horizontal round point here
                float fTarget_Vertical = trans.position.z - Enemy.transform.position.z;
                // Z steering happens only outside a band of 0.25 either side of the target's z;
                // inside it Misuzu runs straight.
                if (fTarget_Vertical <= -fOffsetZChase || fTarget_Vertical >= fOffsetZChase)
                {
                    if (fTarget_Vertical >= 0)
                    {
                        nMoveVertical = 1;
                    }
                    else
                    {
                        nMoveVertical = -1;
                    }
                }
            }
            else
            {
                // Turn around
                fTargetBehindCountdown -= Time.deltaTime;
                if (fTargetBehindCountdown <= 0)
                {
                    // Returning here sends no move input this frame; nDirection is not changed
                    // here and is read again on the next OnEnter, e.g. when
                    // Misuzu_ShoulderTackle_Turning comes back.
                    Enemy.Tackle_TurnAround(Enemy.Facing.FacingSign * -1);
                    return;
                }
            }

            _Timer_DoNotMoveZCountDown -= Time.deltaTime;
            // During the hold only z is zeroed and x running goes on; the timer keeps counting
            // below zero, and only a value above 0 blocks.
            if (_Timer_DoNotMoveZCountDown > 0f)
            {
                nMoveVertical = 0;
            }

            // X always follows the direction fixed on entry; z is -1, 0 or 1 from the steering
            // above.
            Input.Move(nDirection, nMoveVertical);
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy.DisableGroundControl();
            Enemy.WalkSpeed = fOldSpeed;
        }

        #endregion
    }

    public class Misuzu_ShoulderTackle_Turning : MisuzuState
    {
        protected override string EnterAnim { get { return "MisuzuTackleTurn"; } }

        #region Unity

        public override void OnEnter()
        {
            base.OnEnter();
        }

        #endregion

        #region Event Handling

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (Enemy.IsAnimFinished())
            {
                // Returning to Running runs its OnEnter again, which reapplies the stored
                // direction and the run speed.
                this.ChangeState<Misuzu_ShoulderTackle_Running>();
            }
        }

        #endregion

        #region State

        public override void OnExit()
        {
            base.OnExit();
        }

        #endregion
    }

    public class Misuzu_ShoulderTackle_CollideWithPillar : MisuzuState
    {
        #region Member Variables

        float _oldGravityScale;

        #endregion
        #region State

        public override void OnEnter()
        {
            Enemy.SetToAnimTagPosition();
            base.OnEnter();
            _oldGravityScale = Enemy.EntityPhysics.GravityScale;
            Enemy.EntityPhysics.GravityScale = Enemy.VictimReaction.GravityScale();
            Enemy.Puppet.Break();

            // Every controller rumbles when the pillar is hit, not only the attacker's.
            Rumble.RumbleAllControllers(Singleton<RumbleDefs>.instance.MisuzuPillarBreak);
        }

        public override void OnFixedUpdate()
        {
            if (Enemy.EntityPhysics.Velocity.y <= 0.0f)
            {
                if (!Enemy.IsGrounded && Math.Abs(Enemy.EntityPhysics.GravityScale - _oldGravityScale) > float.Epsilon)
                {
                    // As in the meteor knockdown, the fall runs at twice the saved scale while
                    // airborne, e.g. 2 for a saved 1.
                    Enemy.EntityPhysics.GravityScale = _oldGravityScale * 2;
                }
                else if (Enemy.IsGrounded)
                {
                    if (Enemy.EntityPhysics.Velocity.y <= 0f)
                    {
                        // Leaves for the bounce only when grounded and not rising.
                        this.ChangeState<Misuzu_ShoulderTackle_CollideWithPillarBounce>();
                    }
                }
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Enemy.EntityPhysics.GravityScale = _oldGravityScale;
            Enemy.InKnockdown = false;
        }

        #endregion
    }

    public class Misuzu_ShoulderTackle_CollideWithPillarBounce : MisuzuState
    {
        protected override string EnterAnim { get { return Enemy.ClassName + "BlownbackBounce"; } }

        #region State

        public override void OnEnter()
        {
            base.OnEnter();
            Enemy.antiInfinite.Reset();
        }

        #endregion

        #region Unity

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished()) { return; }
            this.ChangeState<Misuzu_ShoulderTackle_CollideWithPillarLie>();
        }

        #endregion
    }

    public class Misuzu_ShoulderTackle_CollideWithPillarLie : MisuzuState
    {
        protected override string EnterAnim { get { return "MisuzuTackleLieDizzy"; } }

        #region Member Variables
        bool bDefeated = false;

        float _blinkRateConter = 1f;
        int nBlinkOffCount = 3;

        float _lieTimer;

        bool bSetInvinicable = false;
        #endregion
        #region State

        public override void OnEnter()
        {
            // Idle is played on layer 0 before base.OnEnter runs.
            Enemy.Animator.Play("MisuzuIdle", 0);

            Enemy.antiInfinite.Reset();
            base.OnEnter();
            bDefeated = false;
            if (Enemy.Stamina <= 0)
            {
                bDefeated = true;
                _blinkRateConter = Enemy._DefeatedBlinkRate;
                nBlinkOffCount = Enemy._DeafeatedBlinkCount;
            }
            bDefeated = false;

            // Lying is marked as started here and ended with SetEndLyingSpecial before the change
            // to Getup.
            Enemy.SetStartLyingSpecial();

            // Invincibility is raised only when Tackle_GetHitTooMuch is true, and bSetInvinicable
            // records that so OnExit clears only its own flag.
            if (Enemy.Tackle_GetHitTooMuch())
            {
                bSetInvinicable = true;
                Enemy._CanNotGetHit = true;
            }
            else
            {
                bSetInvinicable = false;
            }
        }

        public override void OnFixedUpdate()
        {
            if (!bDefeated)
            {
                // The countdown lives on the entity and is stepped by fixedDeltaTime; neither this
                // state nor GetHit resets it, so the remaining time carries over when this state
                // is entered again after a hit.
                Enemy.mfTackle_LieDownTime_Countdown -= Time.fixedDeltaTime;

                if (Enemy.mfTackle_LieDownTime_Countdown <= 0f)
                {
                    Enemy.SetEndLyingSpecial();
                    this.ChangeState<Misuzu_ShoulderTackle_Getup>();
                }
            }
            else
            {
                _blinkRateConter -= Time.deltaTime;
                if (_blinkRateConter <= 0f)
                {
                    for (int nSpriteCount = 0; nSpriteCount < Enemy.mSprites.Length; nSpriteCount++)
                    {
                        if (Enemy.mSprites[nSpriteCount].color.a == 1f)
                        {
                            Enemy.mSprites[nSpriteCount].color.a = 0f;

                            nBlinkOffCount--;

                            if(nBlinkOffCount <= 0)
                            {
                                Enemy.DeleteThisPlayer();
                            }
                        }
                        else
                        {
                            Enemy.mSprites[nSpriteCount].color.a = 1f;
                        }
                    }

                    _blinkRateConter += Enemy._DefeatedBlinkRate;
                }
            }
            
        }

        public override void OnExit()
        {
            base.OnExit();
            if (bSetInvinicable)
            {
                // A flag raised by another state is left as is.
                Enemy._CanNotGetHit = false;
            }
        }

        #endregion
    }

    public class Misuzu_ShoulderTackle_Getup : MisuzuState
    {
        protected override string EnterAnim { get { return Enemy.ClassName + "Getup"; } }

        #region Event Handling

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished()) { return; }
            // The tackle ends once the get-up animation finishes; lying is ended again on exit.
            Enemy.EndSholderTackle();
        }
        #endregion

        #region State
        public override void OnExit()
        {
            base.OnExit();
            Enemy.SetEndLyingSpecial();
        }
        #endregion
    }

    public class Misuzu_ShoulderTackle_GetHit : MisuzuState
    {
        #region Member Variables

        ReactionType _reactionType;
        ReactionDescription _reactionDescription;
        float _oldHorizontalDrag;

        bool bSetInvinicable = false;
        #endregion

        #region State

        public override void OnEnter()
        {
            Enemy.antiInfinite.Reset();
            _reactionType = Enemy.VictimReaction.GetReactionType();
            _reactionDescription = Enemy.GetReactionDescription(_reactionType);

            // The ground-hit clip is always played, whatever the reaction type.
            Enemy.PlayAnimation(Enemy.ClassName + "GroundHit");
            if (Enemy.VictimReaction.ForcedFacing())
            {
                Enemy.VictimReaction.FaceAttacker(Enemy.VictimReaction.FlippedForcedFacing());
            }

            if (!Enemy.VictimReaction.ShouldMoveWithAttacker())
            {
                Enemy.VictimReaction.ApplyImpulse();
            }

            _oldHorizontalDrag = Enemy.EntityPhysics.HorizontalDrag;
            // A reaction drag of -1 keeps the current drag; the old value is restored in OnExit.
            Enemy.EntityPhysics.HorizontalDrag = !Mathf.Approximately(Enemy.VictimReaction.HorizontalDrag(), -1f)
                ? Enemy.VictimReaction.HorizontalDrag()
                : _oldHorizontalDrag;

            Enemy.EntityPhysics.ApplyGravity = true;

            Enemy.IsGettingHit = true;
            Enemy.PauseOnHit.UnPause();

            // As in the lying state, invincibility is raised only when Tackle_GetHitTooMuch is
            // true and cleared on exit only if it was raised here.
            if (Enemy.Tackle_GetHitTooMuch())
            {
                bSetInvinicable = true;
                Enemy._CanNotGetHit = true;
            }
            else
            {
                bSetInvinicable = false;
            }
        }

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished()) { return; }
            
            // After the hit animation Misuzu goes back to lying, unless a phase change is under
            // way, in which case ChangeToLieState is called instead.
            if (!Enemy.m_bChangingPhase)
            {
                this.ChangeState<Misuzu_ShoulderTackle_CollideWithPillarLie>();
            }
            else
            {
                Enemy.ChangeToLieState();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Enemy.EntityPhysics.HorizontalDrag = _oldHorizontalDrag;
            Enemy.IsGettingHit = false;

            // Clears only the flag this state raised.
            if (bSetInvinicable)
            {
                Enemy._CanNotGetHit = false;
            }
        }

        #endregion
    }
}
