/*
 * Enemy AI states for a finite state machine: idle, walk, run, jump, super jump, fall, wall-jump
 * move, attack and charge attack, all built on one abstract base. Each state reads flags and input
 * from the owning EnemyEnitity and its EnemyInput, moves or animates the entity, and requests the
 * next state through Enemy.Fsm via ChangeState<T>. The states share state through the entity
 * rather than through each other: timers such as _TimeInIdle and _WallJumpPercent,
 * addingVelocityPerFrame, and EnemyInput.LockStandardButtonPress. Most subclasses call
 * base.OnEnter first, which unlocks buttons and plays the enter animation, and then apply their
 * own settings, sometimes locking buttons again.
 */
using UnityEngine;
using Rewired;

namespace VALLARIA
{
    /// <summary>
    /// Abstract base for every enemy state. It turns the generic Owner into typed Enemy and Input
    /// accessors, supplies the default enter and exit side effects, and holds the landing and
    /// grounded transition tables that the concrete states reuse.
    /// </summary>
    public abstract class EnemyStates : IState
    {
        /// <summary>
        /// Class that gets used for the Enemy State Machine, 
        /// </summary>
        protected EnemyStates() { }

        #region Class Protection

        /// <summary>
        /// The entity this state drives. Enemy and Input are both derived from it, so it must be an
        /// EnemyEnitity and must be set before any IState method runs.
        /// </summary>
        public MonoBehaviour Owner { get; set; }


        protected EnemyEnitity Enemy
        {
            // The `as` cast yields null when Owner is not an EnemyEnitity, and the members below
            // dereference Enemy without a null check.
            get { return Owner as EnemyEnitity; }
        }

        protected EnemyInput Input
        {
            get
            {
                // This is null when CombatInput is not an EnemyInput. OnEnter and OnExit check for
                // that, but the transition helpers and state updates read Input.Block, Jump and
                // Run directly.
                return Enemy.CombatInput as EnemyInput;
            }
        }


        /// <summary>
        /// Locomotion state have no need to override this getter
        /// unless the locomotion state share with multiple other locomotion state
        /// </summary>
        protected virtual string EnterAnim
        {
            // The empty default makes base OnEnter stop right after unlocking buttons, so a state
            // without an enter animation also skips the gravity, blocking and weapon-animation
            // steps.
            get { return string.Empty; }
        }


        /// <summary>
        /// Locomotion state have no need to override this getter
        /// unless the locomotion state share with multiple other locomotion state
        /// </summary>
        protected virtual string EnterAnim_Weapon
        {
            get { return string.Empty; }
        }


        #endregion

        #region IState Method
        /// <summary>
        /// Every entry unlocks standard button presses. The remaining steps run only when EnterAnim
        /// is non-empty: with an entity whose ClassName is "Grunt", EnemyIdle yields "GruntIdle",
        /// which is played with 0 as the second argument; gravity is then turned back on and
        /// _DoNotAttemptToBlock is set.
        /// </summary>
        public virtual void OnEnter()
        {
            if (Input != null)
            {
                Input.LockStandardButtonPress = false;
            }

            if (EnterAnim == string.Empty)
                return;
            Enemy.PlayAnimation(EnterAnim, 0f);

            Enemy.EntityPhysics.ApplyGravity = true;

            // This is set to true here; EnemyIdle and EnemyWalk set it back to false right after
            // calling base.OnEnter.
            Enemy._DoNotAttemptToBlock = true;


            // EnterAnim_Weapon is empty unless a subclass overrides it, and the call does nothing
            // unless the enemy is carrying a pickup object.
            SetAnimationForOneHandedWeapon(EnterAnim_Weapon);
        }

        protected void DebugLog(string szDebug)
        {
            // The entity name goes first and the message second, both into the formatted line.
            Debug.LogFormat("<color=#990000ff>EnemyStates: </color>  {0} = {1}", Enemy.name, szDebug);
        }

        public virtual void OnUpdate()
        {
        }


        public virtual void OnFixedUpdate()
        {
        }

        /// <summary>
        /// These side effects run for every subclass that calls base.OnExit, so the
        /// _DoNotAttemptToBlock value set by Idle or Walk lasts only while that state is active,
        /// and ground control is always turned off on leaving.
        /// </summary>
        public virtual void OnExit()
        {
            if (Input != null)
            {
                Input.LockStandardButtonPress = false;
            }

            Enemy.DisableGroundControl();

            Enemy._DoNotAttemptToBlock = true;
        }
        #endregion

        /// <summary>
        /// Forwards to the entity's state machine, passing priority through unchanged; -1 is the
        /// default, and the recruit transitions pass 999.
        /// </summary>
        protected void ChangeState<T>(int priority = -1) where T : IState, new()
        {
            Enemy.Fsm.ChangeState<T>(priority);
        }

        public void SetAnimationForOneHandedWeapon(string szActionType = "")
        {
            if (Enemy.IsCarryingPickupObject() == false)
                return;

            Enemy.SetAnimationForWeapon(szActionType);


        }

        /// <summary>
        /// The checks run in this order: bosses never beg, then the Special variation never begs,
        /// then the global DefaultToBegging tweak forces begging even when _WillNotBeg is set, and
        /// after that begging is allowed only for the last member of the team.
        /// </summary>
        protected bool CanGoToBeggingState()
        {

            if (this.Enemy is BossBaseEntity)
            {
                return false;
            }

            if (Enemy.Variations.GetVariationSelected() == CharacterVariationTypes.Special)
            {
                return false;
            }

            else if (Singleton<GameplayTweaks>.instance.DefaultToBegging == true)
            {
                return true;

            }

            else if (Enemy._WillNotBeg == true)
            {
                return false;

            }

            else
            {
                // Without a ScreenLock the manager's LastEnemyInScene decides. With one, the
                // team's combat-entity list must hold at most one entry: a count of 1 returns
                // true, a count of 2 falls through to false.
                if (ScreenLock.Instance == null)
                {
                    if (CombatEnitityMainManager.GetInstance(true).LastEnemyInScene(Enemy.Team.TeamType))
                    {
                        return true;
                    }

                }

                else if (CombatEnitityMainManager.GetInstance(true).GetListOfCombatEntity(Enemy.Team.TeamType).Count <= 1)
                {
                    return true;

                }

            }

            return false;

        }

        // ----------------------Sharable----------------------------

        /// <summary>
        /// Should only be call in enemy transitional animation
        /// </summary>
        /// <param name="IgnoreSuperJump"></param>
        protected void JumpFallUpdate(bool IgnoreSuperJump = true)
        {
            if (Enemy.IsGrounded == false)
            {
                return;
                
            }

            // The character is suppose to be on the ground

            Enemy.SpawnLandVFX();

            // Do we want to override SetNextState?
            var bOverrideState = Enemy.ChangeStateAfterLanded();
            // When the entity's ChangeStateAfterLanded returns true it has picked the next state
            // itself, so the default landing transitions below are skipped.
            if (bOverrideState == true)
                return;


                // Jump and SuperJumpEnd call this with the default true, so they always land into
                // Block, Walk or Idle. Fall passes false, so a super jump lands into
                // EnemySuperJumpEnd, and that state then calls this again with true, which keeps
                // the landing from looping back into SuperJumpEnd.
                if (!Enemy.IsSuperJump() || IgnoreSuperJump)
                {
                    // The navigation path is cleared before any grounded state is chosen, so the
                    // new state does not inherit the old route.
                    Enemy.mNavMeshAgent.ResetPath();
                    if(Input.Block)
                    {
                        ChangeState<EnemyBlock>();
                    }
                    else
                    {
                        if(Enemy.CanWalk()){
                            ChangeState<EnemyWalk>();
                        }
                        else{
                            ChangeState<EnemyIdle>();
                        }


                    }

                }
                else
                {
                    ChangeState<EnemySuperJumpEnd>();
                }


        }

        /// <summary>
        /// Grounded follow-up used when an attack ends. A forced stun wins first, then a pending
        /// stun, which goes to begging or groggy. After that, input is checked in the order Block,
        /// Jump, Run, and the fallback is Walk or Idle. Unlike EnemyIdle, climbing is not checked
        /// here. The method does nothing while the entity is airborne.
        /// </summary>
        protected void SetOnGroundNextState()
        {
            if (Enemy.IsGrounded == false)
                return;

            if (Enemy.Stun._ForceStun)
            {
                // ChangeState is requested before EnterGroggy. Every stun branch in this file
                // keeps that same order.
                ChangeState<EnemyGroggy>();
                Enemy.EnterGroggy();
                return;


            }
            else if (Enemy.Stun.StunPending)
            {
                if (this.CanGoToBeggingState())
                {
                    ChangeState<EnemyBegging>();
                    Enemy.EnterBegging();
                }

                else
                {
                    ChangeState<EnemyGroggy>();
                    Enemy.EnterGroggy();
                }

                return;
                
                
            }





           // Input takes priority in the order Block, then Jump, then Run; the first true flag
           // wins.
           if(Input.Block)
            {
                ChangeState<EnemyBlock>();
            }
            else if(Input.Jump)
                {
                // IsSuperJump picks between the super jump start-up state and the ordinary jump.
                if (Enemy.IsSuperJump())
                {
                    ChangeState<EnemySuperJumpStart>();
                }
                else
                {
                    ChangeState<EnemyJump>();
                }
            }
            else if(Input.Run)
            {
                ChangeState<EnemyRun>();
            }
            else
            {
           

                // Without any movement input, CanWalk decides between walking and standing.
                if (Enemy.CanWalk())
                {
                    ChangeState<EnemyWalk>();
                }
                else
                {
                    ChangeState<EnemyIdle>();
                }



            }
        }

        #region AI_Monad

        protected void RumblePlayerController(RumbleAttachmentData rumbleData)
        {
            var damageInfo = Enemy.VictimReaction.GetAttackDamageInfo();

            if (!(damageInfo.Attacker is Player))
            {
                return;
            }
            

            Player player = (Player)damageInfo.Attacker;

            if (player != null)
            {
                Rumble.RumbleController(player.PlayerID, rumbleData);
            }
        }
        #endregion
    }

    /// <summary>
    /// Idle is SetOnGround exit to wait for commands anchor
    /// </summary>
    public class EnemyIdle : EnemyStates
    {
        public EnemyIdle() { }

        #region State Method
        /// <summary>
        /// Sabuko entities supply their own idle clip name; any other entity uses its ClassName
        /// followed by "Idle".
        /// </summary>
        protected override string EnterAnim
        {
            get
            {
                var szIdleName = "";

                if (Enemy is SabukoEntity)
                {
                    var Sabuko = Enemy as SabukoEntity;
                    szIdleName = Sabuko.GetIdleName();
                }
                else
                {
                    szIdleName = Enemy.ClassName + "Idle";
                }

                return szIdleName;
            }
        }
        #endregion

        /// <summary>
        /// A _ForceFacingOnIdle value of 0 means no forced facing; any other value is handed to
        /// SetFacingFromSign.
        /// </summary>
        private void ForceFacing()
        {
            if(Enemy._ForceFacingOnIdle != 0)
                Enemy.Facing.SetFacingFromSign(Enemy._ForceFacingOnIdle);
        }

        #region IState Method
        /// <summary>
        /// base.OnEnter runs first so the idle animation plays and buttons unlock. The idle timer
        /// and navigation path are then reset, and blocking is re-enabled by setting
        /// _DoNotAttemptToBlock back to false.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            Enemy.EnableGroundControl();
            Enemy._TimeInIdle = 0f;
            Enemy.mNavMeshAgent.ResetPath();
           
            // Only entities that are not puppet slaves lose recruitability on entering idle.
            if(!Enemy.Puppet.IsSlave)
                Enemy._CanBeRecruted = false;

            Enemy._DoNotAttemptToBlock = false;

            ForceFacing();

            // Enemy.DoForceAttackOnIdle runs on every entry into idle, right after facing is
            // forced.
            Enemy.DoForceAttackOnIdle();


        }

        /// <summary>
        /// _TimeInIdle grows by the frame time on each update. Transitions are checked in this
        /// order: forced stun, pending stun, climb up, climb down, then input (Block, Jump, Run),
        /// then CanWalk.
        /// </summary>
        public override void OnUpdate()
        {
           Enemy._TimeInIdle += Time.deltaTime;

            if (Enemy.Stun._ForceStun)
            {
                ChangeState<EnemyGroggy>();
                Enemy.EnterGroggy();
            }
            else if (Enemy.Stun.StunPending)
            {
                if (this.CanGoToBeggingState())
                {
                    ChangeState<EnemyBegging>();

                    Enemy.EnterBegging();
                }

                else
                {
                    ChangeState<EnemyGroggy>();
                Enemy.EnterGroggy();
                }

            }
            else if(Enemy.Climb.CanClimb())
            {
                    // Climbing is checked only after both stun cases, so a stunned enemy never
                    // starts climbing from idle.
                    ChangeState<EnemyClimb>();

            } else if(Enemy.Climb.CanClimbDown()) {
                    ChangeState<EnemyClimbTopDown>();
            }
            else
            {


                if (Input.Block)
                {
                    ChangeState<EnemyBlock>();
                }
                else if (Input.Jump)
                {
                    if (Enemy.IsSuperJump())
                    {
                        ChangeState<EnemySuperJumpStart>();
                    }
                    else
                    {
                        ChangeState<EnemyJump>();
                    }
                }
                else if (Input.Run)
                {

                    ChangeState<EnemyRun>();
                }
                else if (Enemy.CanWalk())
                {

                    // There is no else branch, so the enemy stays idle when nothing above applies.
                    ChangeState<EnemyWalk>();
                }

        }
            // CheckFall runs on every update, even in a frame where a transition was already
            // requested above.
            Enemy.CheckFall();

        }
        #endregion

    }

    /// <summary>
    /// Common Walk class for AI
    /// </summary>
    public class EnemyWalk : EnemyStates
    {
        public EnemyWalk() { }

        #region State Method
        /// <summary>
        /// Same naming rule as idle: Sabuko entities provide the clip name, and all others use
        /// ClassName plus "Walk".
        /// </summary>
        protected override string EnterAnim
        {
            get
            {
                var szWalkName = "";


                if (Enemy is SabukoEntity)
                {
                    var Sabuko = Enemy as SabukoEntity;
                    szWalkName = Sabuko.GetWalkName();
                
                }
                else
                {
                    szWalkName = Enemy.ClassName + "Walk";
                }

                return szWalkName;
                
            }
        }
        #endregion

        /// <summary>
        /// Counts how long CanWalk has stayed false without a break, so a brief blocked frame does
        /// not drop the enemy into idle.
        /// </summary>
        float _CanWallOffForTime;

        #region IState Method
        /// <summary>
        /// Mirrors EnemyIdle entry, but without resetting the idle timer or the path. The wall
        /// timer is cleared on each entry, so time from an earlier walk does not carry over.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            Enemy.EnableGroundControl();

            if (!Enemy.Puppet.IsSlave)
                Enemy._CanBeRecruted = false;

            Enemy._DoNotAttemptToBlock = false;

            Enemy.DoForceAttackOnIdle();

            _CanWallOffForTime = 0.0f;
        }

        /// <summary>
        /// Unlike idle, walk has no pending-stun branch, and it goes to Run through Enemy.CanRun
        /// rather than Input.Run. Forced stun, climbing and Block or Jump input are still checked
        /// first.
        /// </summary>
        public override void OnUpdate()
        {

            if (Enemy.Stun._ForceStun)
            {
                ChangeState<EnemyGroggy>();
                Enemy.EnterGroggy();
            }

            else if (Enemy.Climb.CanClimb())
            {
                ChangeState<EnemyClimb>();

            }
            else if (Enemy.Climb.CanClimbDown())
            {
                ChangeState<EnemyClimbTopDown>();
            }
            else if (Input.Block)
            {
                ChangeState<EnemyBlock>();
            }
            else if (Input.Jump)
            {
                if (Enemy.IsSuperJump())
                    ChangeState<EnemySuperJumpStart>();
                else
                    ChangeState<EnemyJump>();
            }
            else if (Enemy.CanRun())
            {
                ChangeState<EnemyRun>();
            }
            else if (Enemy.CanWalk() == false)
            {
                // Example: at a steady 60 frames per second about 12 consecutive blocked frames
                // reach 0.2 seconds and switch to idle. A single walkable frame resets the count
                // through the else branch.
                _CanWallOffForTime += Time.deltaTime;
                if (_CanWallOffForTime >= 0.2f)
                {
                    ChangeState<EnemyIdle>();
                }

            }
            else
            {
                _CanWallOffForTime = 0.0f;
            }

            // Like idle, CheckFall runs on every update, whatever transition was chosen above.
            Enemy.CheckFall();
        }
        #endregion
    }

    /// <summary>
    /// Common Run class for AI
    /// </summary>
    public class EnemyRun : EnemyWalk
    {
        public EnemyRun() { }

        #region State Method
        protected override string EnterAnim
        {
            get
            {
                // Run has no Sabuko special case; every entity uses ClassName plus "Run".
                return Enemy.ClassName + "Run";
            }
        }
        #endregion

        #region IState Method
        /// <summary>
        /// base is EnemyWalk.OnEnter, which in turn runs the common entry, so ground control,
        /// recruit and block flags are set before the dash effect spawns.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            Enemy.SpawnDashVFX();
        }

        /// <summary>
        /// The run drops to walk when horizontal input points against the facing, or when there is
        /// vertical input but no horizontal input. Example: HorizontalDir 1 while FacingSign is -1
        /// sets bend. The right-hand test needs exactly 1, while the left-hand test accepts any
        /// value at or below -1.
        /// </summary>
        public override void OnUpdate()
        {
            bool bend = false;
            if (Input.HorizontalDir == 1)
            {
                if (Enemy.Facing.FacingSign == -1)
                    bend = true;
            }
            else if (Input.HorizontalDir <= -1)
            {
                if (Enemy.Facing.FacingSign == 1)
                    bend = true;
            }

            if (Mathf.Abs(Input.VerticalDir) > 0 && Mathf.Approximately(Input.HorizontalDir, 0))
            {
                bend = true;
            }

            if (bend)
            {
                ChangeState<EnemyWalk>();
            }


            // Walk's transition checks still run in the same frame, even after a switch to
            // EnemyWalk has been requested.
            base.OnUpdate();
        }
        #endregion
    }

    /// <summary>
    /// Common Jump class for AI
    /// </summary>
    public class EnemyJump : EnemyStates
    {
        public EnemyJump() { }


        #region State Method
        protected override string EnterAnim
        {
            get { return Enemy.ClassName + "Jump"; }
        }
        #endregion

        /// <summary>
        /// Lets the jump be cut short by a button release only once per jump.
        /// </summary>
        bool _jumpRelease;
        #region IState Method
        /// <summary>
        /// The pickup object is dropped before the jump impulse, and CanAirAttack stays true until
        /// OnExit clears it.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            Enemy.SpawnJumpVFX();
            Enemy.DropPickupObject();
            Enemy.Jump();
            _jumpRelease = false;
            // Passes whether the previous state was EnemyRun as the first argument, so a running
            // jump and a standing jump configure air control differently.
            Enemy.EnableAirControl(Enemy.Fsm.IsPreviousState<EnemyRun>(), true);
            Enemy.CanAirAttack = true;
            Enemy._CanBeRecruted = false;
        }

        public override void OnUpdate()
        {
            if (!_jumpRelease)
            {
                if (Enemy.CombatInput.JumpRelease)
                {
                    _jumpRelease = true;
                    // A release halves the upward speed once: a vertical velocity of 8 becomes 4,
                    // which shortens the arc.
                    Enemy.EntityPhysics.SetVelocityY(Enemy.EntityPhysics.Velocity.y * 0.5f);
                }
            }

            // At the apex (vertical velocity at or below zero) the jump becomes a fall, unless the
            // state machine already has EnemyJumpAttack queued as the next state.
            if (Enemy.EntityPhysics.Velocity.y <= 0f && !Enemy.Fsm.IsNextState<EnemyJumpAttack>())
            {
                ChangeState<EnemyFall>();
            }
            else
            {
                // A climb request does not end the update; JumpFallUpdate still runs right after
                // it in the same frame.
                if (Enemy.Climb.CanClimb())
                {
                    ChangeState<EnemyClimb>();
                }
                JumpFallUpdate();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Enemy.CanAirAttack = false;
        }
        #endregion
    }

    /// <summary>
    /// Common SuperJumpStart class for AI
    /// </summary>
    public class EnemySuperJumpStart : EnemyStates
    {
        public EnemySuperJumpStart() { }

        #region State Method
        protected override string EnterAnim
        {
            get { return Enemy.ClassName + "SuperJumpStart"; }
        }
        #endregion

        #region IState Method
        /// <summary>
        /// base.OnEnter unlocks the buttons, and this line locks them again for the length of the
        /// start-up animation; base.OnExit unlocks them on leaving.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            Input.LockStandardButtonPress = true;
        }

        /// <summary>
        /// The state waits in fixed update until the start-up animation ends, then hands over to
        /// the normal jump state.
        /// </summary>
        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
                return;
            ChangeState<EnemyJump>();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
        #endregion
    }

    /// <summary>
    /// Common SuperJumpEnd class for AI
    /// </summary>
    public class EnemySuperJumpEnd : EnemyStates
    {
        public EnemySuperJumpEnd() { }

        #region State Method
        protected override string EnterAnim
        {
            get { return Enemy.ClassName + "SuperJumpEnd"; }
        }
        #endregion

        #region IState Method
        /// <summary>
        /// Horizontal velocity is zeroed, so the recovery animation plays in place with buttons
        /// locked.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            Enemy.EntityPhysics.SetVelocityX(0f);
            Input.LockStandardButtonPress = true;
        }

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
                return;
            // Uses the default IgnoreSuperJump value of true, so the landing goes to Block, Walk
            // or Idle and never back into this state.
            JumpFallUpdate();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
        #endregion
    }

    /// <summary>
    /// Class for AI used when the character has stepped off
    /// </summary>
    public class EnemyFall : EnemyStates
    {
        public EnemyFall() { }

        /// <summary>
        /// Records on entry whether the fall came from a run; only falls that did not come from a
        /// run lose air control after a second.
        /// </summary>
        bool bLastStateWasRun;

        #region State Method
        protected override string EnterAnim
        {
            get { return Enemy.ClassName + "Fall"; }
        }
        #endregion

        #region IState Method
        /// <summary>
        /// Any carried pickup object is dropped. Upward speed is clamped to zero so the fall starts
        /// at once: a vertical velocity of 3 on entry becomes 0, while -2 is left as it is.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();

            if(Enemy.IsCarryingPickupObject())
                Enemy.DropPickupObject();

            if (Enemy.EntityPhysics.Velocity.y > 0f)
            {

                Enemy.EntityPhysics.SetVelocityY(0f);
            }

            bLastStateWasRun = Enemy.Fsm.IsPreviousState<EnemyRun>();
            Enemy.EnableAirControl(true, false);
            Enemy.CanAirAttack = true;
            Enemy._CanBeRecruted = false;
            Enemy._TimeInFallState = 0.0f;
        }


        public override void OnUpdate()
        {
            if(Enemy.Climb.CanClimb())
            {
                ChangeState<EnemyClimb>();
                // do not return
            }

            Enemy._TimeInFallState += Time.deltaTime;

            // Example: with a fall that did not start from a run, _TimeInFallState passes 1.0
            // after about one second, and from then on air control is disabled on every update.
            if (bLastStateWasRun == false && Enemy._TimeInFallState >= 1.0f)
            {
                // If the character was not in Run, disable air 
                // control if they have spent a second or more since
                // he fell
                Enemy.EnableAirControl(false, false);
            }


            // Passes false so that landing from a super jump goes through EnemySuperJumpEnd.
            JumpFallUpdate(false);
        }

        public override void OnExit()
        {
            base.OnExit();
            Enemy.CanAirAttack = false;
        }
        #endregion
    }

    /// <summary>
    /// Class for AI for wallJumping mechanics
    /// </summary>
    public class EnemyWallJumpMove : EnemyStates
    {
        /// <summary>
        /// Start and end points of the straight-line move to the wall; OnUpdate interpolates
        /// between them.
        /// </summary>
        Vector3 vec3Pos_Start = Vector3.zero;
        Vector3 vec3Pos_End = Vector3.zero;

        /// <summary>
        /// Set to -1 for a wall on the left, 1 for a wall on the right, and 0 when neither line
        /// cast hit anything.
        /// </summary>
        int nDirection;
        float fSpeed;

        public EnemyWallJumpMove() { }

        #region IState Method
        /// <summary>
        /// Does not call base.OnEnter. It casts one line left and one line right, each
        /// DistanceCheck_x long, from WallHight above the current position against the Default,
        /// WorldStatic and WorldPlatform layers. It then picks a wall and prepares the interpolated
        /// move toward it.
        /// </summary>
        public override void OnEnter()
        {
            Enemy._CanBeRecruted = false;
            Enemy.CanAirAttack = true;
            vec3Pos_Start = Enemy.transform.position;
            var moveData = Enemy.CurrentMove as WallJumpMoveDescription;

            bool bleft = false;
            Vector3 vec3SafePos_Left = Vector3.zero;
            // The MeshCollider bounds are read only when a cast hits. They offset the hit point so
            // the entity's edge, not its pivot, ends at the wall.
            MeshCollider meshCollider = Enemy.GetComponent<MeshCollider>();
            Vector3 start_left = vec3Pos_Start;
            start_left.y += moveData.WallHight;
            Vector3 end_left = start_left;
            end_left.x -= moveData.DistanceCheck_x;
            // Each layer index becomes a bit with 1 << index, and the three bits are combined with
            // OR into one mask.
            int layerDefault = (1 << LayerMask.NameToLayer("Default"));
            int layerWorldStatic = (1 << LayerMask.NameToLayer("WorldStatic"));
            int layerWorldPlatform = (1 << LayerMask.NameToLayer("WorldPlatform"));
            RaycastHit hit;
            if (Physics.Linecast(start_left, end_left,out hit, layerDefault| layerWorldStatic| layerWorldPlatform))
            {
                bleft = true;
                vec3SafePos_Left = hit.point;
                // This is the distance from the pivot to the collider's left edge. Example: pivot
                // x 5 and bounds.min.x 4.6 give 0.4, so a wall hit at x 2 yields an end x of 2.4.
                var diff_pos_x = meshCollider.transform.position.x - meshCollider.bounds.min.x;
                vec3SafePos_Left.x += diff_pos_x;
            }

            bool bRight = false;
            Vector3 vec3SafePos_Right = Vector3.zero;
            Vector3 start_right = vec3Pos_Start;
            start_right.y += moveData.WallHight;
            Vector3 end_right = start_right;
            end_right.x += moveData.DistanceCheck_x;
            int layerDefault2 = (1 << LayerMask.NameToLayer("Default"));
            int layerWorldStatic2 = (1 << LayerMask.NameToLayer("WorldStatic"));
            int layerWorldPlatform2 = (1 << LayerMask.NameToLayer("WorldPlatform"));
            RaycastHit hit2;
            if (Physics.Linecast(start_right, end_right, out hit2, layerDefault2 | layerWorldStatic2 | layerWorldPlatform2))
            {
                bRight = true;
                vec3SafePos_Right = hit2.point;
                // The mirror case for the right side: a right edge 0.4 past the pivot and a wall
                // hit at x 9 yield an end x of 8.6.
                var diff_pos_x = meshCollider.bounds.max.x - meshCollider.transform.position.x;
                vec3SafePos_Right.x -= diff_pos_x;
            }

            // When both sides hit, the nearer wall wins. Equal distances fall to the right-hand
            // wall because the comparison is strict.
            if (bleft && bRight)
            {
                float fDistance_Left = Mathf.Abs(vec3SafePos_Left.x - Enemy.transform.position.x);
                float fDistance_Right = Mathf.Abs(vec3SafePos_Right.x - Enemy.transform.position.x);

                if(fDistance_Left < fDistance_Right)
                {
                    vec3Pos_End = vec3SafePos_Left;
                    nDirection = -1;
                }
                else
                {
                    vec3Pos_End = vec3SafePos_Right;
                    nDirection = 1;
                }
            }
            else if (bleft)
            {
                vec3Pos_End = vec3SafePos_Left;
                nDirection = -1;
            }
            else if (bRight)
            {
                vec3Pos_End = vec3SafePos_Right;
                nDirection = 1;
            }
            else
            {
                nDirection = 0;
            }

            // The move is prepared only when a wall was found. Physics, gravity and controls are
            // turned off so the interpolation owns the position. Speed is the reciprocal of
            // DurationToWall: a duration of 0.5 gives 2, so the percent reaches 1 after half a
            // second.
            if (nDirection != 0)
            {
                Enemy.EntityPhysics.ApplyGravity = false;
                Enemy.EntityPhysics.Velocity = Vector3.zero;
                Enemy.DisableAirControl();
                Enemy.DisableGroundControl();
                Enemy.PlayAnimation(Enemy.CurrentMove.MoveName, 0.0f);
                fSpeed = 1.0f / moveData.DurationToWall;
                Enemy._WallJumpPercent = 0.0f;
                Enemy.Facing.SetFacingFromSign(nDirection);
            }

            // Buttons are locked even when no wall was found; base.OnExit unlocks them on leaving.
            Input.LockStandardButtonPress = true;
        }

        /// <summary>
        /// Without a wall the state returns to idle on its first update. Otherwise the entity is
        /// placed along the start-to-end line each frame.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();

            if(nDirection == 0)
            {
                ChangeState<EnemyIdle>();
                return;
            }

            Enemy._WallJumpPercent += Time.deltaTime * fSpeed;
            // Vector3.Lerp clamps its parameter to the 0–1 range, so once the percent passes 1 the
            // entity stays at the end point; this method never leaves the state in that case.
            Enemy.transform.position = Vector3.Lerp(vec3Pos_Start, vec3Pos_End, Enemy._WallJumpPercent);
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
        }

        /// <summary>
        /// Clears the air-attack and nearby-team flags, and resets the shared wall-jump percent so
        /// the next wall jump starts from zero.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            Enemy.CanAirAttack = false;
            Enemy.CheckForNearbyOtherTeams = false;
            Enemy._WallJumpPercent = 0.0f;
        }
        #endregion
    }

    /// <summary>
    /// Class for AI to do attack as charge a certain distance toward the target.
    /// </summary>
    public class EnemyAttack : EnemyStates
    {
        public EnemyAttack() { }
        /// <summary>
        /// -1 marks the charge speed as not yet computed; Normal_Update fills it in on its first
        /// run.
        /// </summary>
        float fSpeed = -1f;
        Vector3 vec3Pos_Start;
        Vector3 vec3Pos_End;

        bool bChaseTarget;

        /// <summary>
        /// These fields serve the GoToTargetSpecial variant: interpolation speed and progress, the
        /// forced facing, and the flat direction toward the predicted target.
        /// </summary>
        float GotoSpecial_Speed;
        int GotoSpecial_FaceDir;
        float GotoSpecial_Percentage;
        Vector3 GotoSpecial_DirectionNormal = Vector3.zero;

        /// <summary>
        /// Makes Normal_FixedUpdate skip its first call after the animation reports finished, so
        /// the end-of-attack transition happens one fixed step later.
        /// </summary>
        protected bool _delayAnimFinished = true;

        #region IState Method
        /// <summary>
        /// Does not call base.OnEnter, so buttons are not unlocked here. The move animation is
        /// played directly, and the start and end points for the approach are computed from the
        /// current target.
        /// </summary>
        public override void OnEnter()
        {
            _delayAnimFinished = true;
            Enemy.RetaliateDone();

            Enemy.ForceAttackOnIdle(AI_MoveToAttackRange.AttackType.None);
            Enemy.PlayAnimation(Enemy.CurrentMove.MoveName, 0f);
            Enemy.EntityPhysics.ApplyGravity = true;

            Enemy._CanBeRecruted = false;

            // A stamina value of zero or below only logs an error; the attack still proceeds.
            if (Enemy.Stamina <= 0)
            {
                Debug.LogErrorFormat("Enemy is Attacking dispite hp is at zero or below\n{0}, hp = {1}", Enemy.name, Enemy.Stamina);
            }

            bChaseTarget = false;
            // Detect target distance and dynamic walking to the target
            if (Enemy.CurrentMove.MoveToTargetDistance)
            {
                // fSpeed is reset for each attack so the charge speed is recomputed from the new
                // distance. With no target, the end point equals the start point and the computed
                // speed is 0.
                fSpeed = -1f;
                vec3Pos_Start = Enemy.transform.position;
                vec3Pos_End = vec3Pos_Start;
                if (Enemy._target != null)
                {
                    vec3Pos_End.x = Enemy._target.transform.position.x;
                    //Apply NavigationAgent projected position predictor
                    Vector3 Predict = CombatEnitityMainManager.GetInstance(true).PredictPosition(Enemy._target, 1.5f, 1.0f);
                    // The predicted x replaces the raw target x assigned just above.
                    vec3Pos_End.x = Predict.x;

                    // The end point is kept within MoveToTargetMaxDistanceX of the start: a start
                    // x of 2 with a limit of 3 allows -1 to 5, so a predicted x of 7 becomes 5.
                    vec3Pos_End.x = Mathf.Clamp(vec3Pos_End.x,
                        vec3Pos_Start.x - Enemy.CurrentMove.MoveToTargetMaxDistanceX,
                        vec3Pos_Start.x + Enemy.CurrentMove.MoveToTargetMaxDistanceX);


                    vec3Pos_End.z = Predict.z;

                    // y stays at the start height, so the approach is horizontal and z follows the
                    // prediction.
                    vec3Pos_End.y = vec3Pos_Start.y;

                    // An optional second limit applies the same way on each side: with
                    // GoToTargetSpecial_MaxDistance_X set to 1.5 and a start x of 2, an end x of 4
                    // is pulled back to 3.5. A value of 0 or below turns the limit off.
                    if(Enemy.CurrentMove.GoToTargetSpecial_MaxDistance_X > 0.0f)
                    {
                        var distance_x = vec3Pos_End.x - vec3Pos_Start.x;
                        if (distance_x < 0)
                        {
                            if(distance_x < -Enemy.CurrentMove.GoToTargetSpecial_MaxDistance_X)
                            {
                                vec3Pos_End.x = vec3Pos_Start.x - Enemy.CurrentMove.GoToTargetSpecial_MaxDistance_X;
                            }
                        }
                        else if(distance_x > 0)
                        {
                            if (distance_x > Enemy.CurrentMove.GoToTargetSpecial_MaxDistance_X)
                            {
                                vec3Pos_End.x = vec3Pos_Start.x + Enemy.CurrentMove.GoToTargetSpecial_MaxDistance_X;
                            }
                        }
                    }

                    // The end point is then passed through Helper_Level.ClampWithLevel with fixed
                    // bounds before it is used.
                    vec3Pos_End = Helper_Level.ClampWithLevel(vec3Pos_End, new Vector2(-4.5f,-0.51f),new Vector2(-7.25f,7.25f), new Vector2(-11.25f, 11.25f));
                    bChaseTarget = true;

                    // For the special variant, the direction is taken on the ground plane by
                    // zeroing y. Speed is the multiplier divided by the animation length: with a
                    // duration of 0.8 and a multiplier of 1, the interpolation reaches the end
                    // point after 0.8 seconds.
                    if (Enemy.CurrentMove.GoToTargetSpecial)
                    {
   
                        Vector3 vec3PreditTarget = Predict;
                        vec3PreditTarget.y = 0.0f;
                        Vector3 vec3NowPos = Enemy.transform.position;
                        vec3NowPos.y = 0.0f;
                        GotoSpecial_DirectionNormal = vec3PreditTarget - vec3NowPos;
                        GotoSpecial_DirectionNormal.Normalize();

                        GotoSpecial_Speed = 1.0f / Enemy.GetAnimDuration();
                        GotoSpecial_Speed *= Enemy.CurrentMove.GoToTargetSpecial_SpeedMultiplier;

                        if (Enemy.CurrentMove.GoToTargetSpecial_FaceTarget)
                        {
                            // A direction x of exactly 0 counts as facing left.
                            if (GotoSpecial_DirectionNormal.x > 0)
                            {
                                GotoSpecial_FaceDir = 1;
                            }
                            else
                            {
                                GotoSpecial_FaceDir = -1;
                            }

                            Enemy.Facing.SetFacingFromSign(GotoSpecial_FaceDir);
                        }
                      

                        GotoSpecial_Percentage = 0.0f;
                    }


                }
            }
        }




        /// DO NOT ATTEMPT TO OVERIDE THE UPDATE WILL CAUSE INCONSISTANT BEHAVIOUR DURING ATTACK it appears that attack cycle is set before attack input.update is even called wtf??
        /// 
        /// 



        public override void OnUpdate()
        {
            // All per-frame attack movement lives in Normal_Update.
            Normal_Update();
        }

        public override void OnFixedUpdate()
        {
            Normal_FixedUpdate();
        }

        /// <summary>
        /// The added velocity is cleared only for the special variant. AttackFinish runs only when
        /// the animation had finished, so an attack that is interrupted leaves without it.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();

            if (Enemy.CurrentMove.GoToTargetSpecial)
            {
                Enemy.addingVelocityPerFrame = Vector3.zero;
            }

            if (Enemy.IsAnimFinished())
                Enemy.AttackFinish();
        }

        #endregion


        /// <summary>
        /// Applies the attack's approach movement, then reacts to a navigation breakout. The
        /// breakout type is read first but only acted on after the movement for this frame has been
        /// written.
        /// </summary>
        private void Normal_Update()
        {
            NavigationBreakout.BreakoutType breakoutType = Enemy.NavigationBreakout.GeBreakoutType();

            // Movement applies only when the entity allows it and the current move is a
            // move-to-target attack.
            if (Enemy.CanBeMoveToTargetDistanceX && Enemy.CurrentMove.MoveToTargetDistance)
            {
                if (Enemy.CurrentMove.GoToTargetSpecial)
                {
                    // The special variant moves by interpolation from start to end; Lerp stops at
                    // the end point once the percentage passes 1.
                    GotoSpecial_Percentage+= Time.deltaTime* GotoSpecial_Speed;
                    Enemy.transform.position = Vector3.Lerp(vec3Pos_Start, vec3Pos_End, GotoSpecial_Percentage);

                }
                else
                {
                    // Computed once per attack. Example: an x distance of 3 with an animation of
                    // 0.6 seconds gives 5 units per second. The direction comes from FacingSign,
                    // not from the sign of the distance.
                    if (fSpeed < 0)
                    {
                        float fDistance = vec3Pos_Start.x - vec3Pos_End.x;
                        fSpeed = Mathf.Abs(fDistance) / Enemy.GetAnimDuration();
                    }

                    Vector3 velocityThisFrame = Vector3.zero;

                    bool bBuild = true;
                    // With this option set, no horizontal push is added while the AnimMover is
                    // inactive.
                    if (Enemy.CurrentMove.MoveToTargetDistance_MoveOnlyOnAnimMoverOn)
                    {
                        if (Enemy.AnimMover.IsActive == false)
                        {
                            bBuild = false;
                        }
                    }

                    if (bBuild)
                    {
                        velocityThisFrame.x = Enemy.Facing.FacingSign * fSpeed;
                    }
                    // The z push depends on the fixed start-to-end z gap, so it stays constant for
                    // the whole attack. Example: start z 0, end z 2, speed 1.5 gives a z velocity
                    // of +3. Gaps of 0.1 or less add none.
                    if (Enemy.CurrentMove.MoveToTargetDistance_Z)
                    {
                        bBuild = true;
                        if (Enemy.CurrentMove.MoveToTargetDistance_MoveOnlyOnAnimMoverOn)
                        {
                            if (Enemy.AnimMover.IsActive == false)
                            {
                                bBuild = false;
                            }
                        }
                        if (bBuild)
                        {
                            float fDistance = vec3Pos_Start.z - vec3Pos_End.z;
                            float fDistanceAbs = Mathf.Abs(fDistance);

                            if (fDistanceAbs > 0.1f)
                            {
                                int signal;
                                if (fDistance < 0)
                                {
                                    signal = 1;
                                }
                                else
                                {
                                    signal = -1;
                                }

                                velocityThisFrame.z = signal * Enemy.CurrentMove.MoveToTargetDistance_Z_Speed * fDistanceAbs;
                            }
                        }
                    }

                    // This replaces the previous frame's added velocity instead of accumulating
                    // onto it.
                    Enemy.addingVelocityPerFrame = velocityThisFrame;
                }
            }

           // Facing is reapplied every frame so the special variant keeps facing the target
           // throughout the attack.
           if (Enemy.CurrentMove.GoToTargetSpecial && Enemy.CurrentMove.GoToTargetSpecial_FaceTarget)
            {
                Enemy.Facing.SetFacingFromSign(GotoSpecial_FaceDir);
            }


            // A Jump breakout leaves the attack for a super jump or normal jump, and a Direction
            // breakout returns to walking.
            if (breakoutType == NavigationBreakout.BreakoutType.Jump)
            {
                if (Enemy.IsSuperJump())
                {
                    ChangeState<EnemySuperJumpStart>();
                }
                else
                {
                    ChangeState<EnemyJump>();
                }
            }
            else if (breakoutType == NavigationBreakout.BreakoutType.Direction)
            {
                ChangeState<EnemyWalk>();
            }
        
        }

        /// <summary>
        /// The transition out of the attack waits for three things in order: the animation has
        /// finished, the move uses the standard ending, and one extra fixed step has passed. Only
        /// then is the next state chosen, as recruit, fall or grounded.
        /// </summary>
        private void Normal_FixedUpdate()
        {
            base.OnFixedUpdate();

            if (!Enemy.IsAnimFinished())
                return;

            if (!Enemy.CurrentMove._UseStandardEndOfAnimation)
                return;


            // The the first animation frame will call FixedUpdate, allow me to ignore the option for one
            // frame

            if (_delayAnimFinished)
            {
                // The flag is cleared here, so the next fixed step that still sees a finished
                // animation goes on to pick the next state.
                _delayAnimFinished = false;
                return;
            }

            if (Enemy.IsRecruitAssistEntity())
            {
                Enemy.IsRecruitJumpInFinish = false;
                // Recruit-assist entities always leave through EnemyRecruit with priority 999,
                // ahead of the fall and ground checks.
                ChangeState<EnemyRecruit>(999);
                return;
            }

            // An airborne enemy falls; a grounded one takes the shared grounded transition table.
            if (!Enemy.IsGrounded)
                ChangeState<EnemyFall>();
            else
            {
                SetOnGroundNextState();
            }
        }
    }

    /// <summary>
    /// Class for AI to do Charge Attack
    /// </summary>
    public class EnemyChargeAttack : EnemyStates
    {
        public EnemyChargeAttack() { }

        #region IState Method
        /// <summary>
        /// These fields hold per-charge values: the move data, the braking horizontal speed, the
        /// saved gravity scale to restore on exit, curve progress and the start position.
        /// </summary>
        ChargeMoveDescription chargeMoveDescription;
        float fCurrentVelocityX;
        float fCurrentVelocityY;
        float fOldGravityScale;
        float fPercentage;
        Vector3 startPos;

        /// <summary>
        /// Does not call base.OnEnter. It plays the move, launches with the move's vertical
        /// velocity, optionally overrides gravity, and starts the attack countdown.
        /// </summary>
        public override void OnEnter()
        {
            // While this flag is true, both update methods return immediately and stop driving the
            // charge.
            Enemy.bugfix_ChargeAttackGotHit = false;

            Enemy.PlayAnimation(Enemy.CurrentMove.MoveName, 0f);
            Enemy.EntityPhysics.ApplyGravity = true;

            chargeMoveDescription = Enemy.CurrentMove as ChargeMoveDescription;

            if (chargeMoveDescription.YVelocity > 0.0f)
            {
                // An upward launch marks the entity airborne, so the grounded check in
                // OnFixedUpdate waits for a real landing.
                Enemy.IsGrounded = false;
            }

            Enemy._CountdownInState = chargeMoveDescription.AttackDuration;
            Enemy.DisableGroundControl();
            Enemy.CheckForNearbyOtherTeams = false;
            Enemy.EntityPhysics.SetVelocityY(chargeMoveDescription.YVelocity);

            // The gravity scale is saved so OnExit can restore it. A negative OverrideGravityScale
            // keeps the current scale.
            fOldGravityScale = Enemy.EntityPhysics.GravityScale;
            if (chargeMoveDescription.OverrideGravityScale >= 0)
            {
                Enemy.EntityPhysics.GravityScale = chargeMoveDescription.OverrideGravityScale;
            }

            fCurrentVelocityX = chargeMoveDescription.ChargeSpeed;


            Enemy._CanBeRecruted = false;

            // because override animation curve
            fPercentage = 0.0f; 
            // Nothing else in this class writes fCurrentVelocityY, so the vertical added velocity
            // is 0 and height comes from the launch velocity, gravity or the override curve.
            fCurrentVelocityY = 0.0f; 
            startPos = Enemy.transform.position;

            // when the attack is in the air, to action for player;
            Input.LockStandardButtonPress = true;

            // Not finish yet
            Enemy.ForcePlayEndAnimation = false;
        }


        /// <summary>
        /// Each frame the horizontal charge push is written unless the hit pause is active. Gravity
        /// is turned back on if something else switched it off.
        /// </summary>
        public override void OnUpdate()
        {
            if (Enemy.bugfix_ChargeAttackGotHit)
            {
                return;
            }
            
           if(!Enemy.PauseOnHit.IsPaused)
            {
                Enemy.addingVelocityPerFrame.x = Enemy.Facing.FacingSign * fCurrentVelocityX;
                Enemy.addingVelocityPerFrame.y = fCurrentVelocityY;

                if (!Enemy.EntityPhysics.ApplyGravity)
                {
                    Enemy.EntityPhysics.ApplyGravity = true;
                }
            }

      

        }

        /// <summary>
        /// Counts down the attack time, brakes the charge speed, and decides when the charge is
        /// over. It either follows the height curve when gravity is zero, or waits for the vertical
        /// speed, the countdown and the landing.
        /// </summary>
        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            if (Enemy.bugfix_ChargeAttackGotHit)
            {
                return;
            }

            /// Modify the speed. Currently all the value will be clear for zero. Could be change
            /// to filter when sometime it is postive and sometime is negative.
            Enemy._CountdownInState -= Time.fixedDeltaTime;


            // Braking moves the speed toward zero without crossing it. Example: a speed of 10 with
            // BreakSpeed_X 20 and a fixed step of 0.02 loses 0.4 per step and reaches 0 after 25
            // steps.
            if(fCurrentVelocityX != 0.0f && chargeMoveDescription.BreakSpeed_X >0.0f)
            {
                if(fCurrentVelocityX > 0.0f)
                {
                    fCurrentVelocityX -= chargeMoveDescription.BreakSpeed_X * Time.fixedDeltaTime;

                    if(fCurrentVelocityX < 0.0f)
                        fCurrentVelocityX = 0.0f;
                }
                else
                {
                    fCurrentVelocityX += chargeMoveDescription.BreakSpeed_X * Time.fixedDeltaTime;

                    if (fCurrentVelocityX > 0.0f)
                        fCurrentVelocityX = 0.0f;
                }
            }

            // With zero gravity, height follows OverrideAnimationCurve. Progress grows by the
            // current speed times the step: a speed of 2 at 0.02 adds 0.04 per step, so the curve
            // finishes after 25 steps.
            if (Enemy.EntityPhysics.GravityScale == 0)
            {
                fPercentage += fCurrentVelocityX * Time.fixedDeltaTime;
                float newPositionY = chargeMoveDescription.OverrideAnimationCurve.Evaluate(fPercentage);
                Vector3 newPos = Enemy.Rigidbody.position;
                newPos.y = startPos.y + newPositionY * chargeMoveDescription.OverideAnimationCurveEndHeight;
                Enemy.Rigidbody.MovePosition(newPos);

                if (fPercentage < 1.0f)
                {
                    return;
                }

            }
            else
            {
                // When Gravity go down and the velocity - we finish
                if (Enemy.EntityPhysics.Velocity.y > chargeMoveDescription.StopWhenVelocityIsBelow)
                {
                    // When CountDownInState reach 0
                    if (Enemy._CountdownInState > 0.0f)
                        return;

                    // Wait till Enemy.IsGround
                    if (!Enemy.IsGrounded)
                        return;
                }
            }

            // When the move has an ending animation, this only raises ForcePlayEndAnimation and
            // makes no state change itself.
            if (chargeMoveDescription.HasEndingAnimation)
            {
                Enemy.ForcePlayEndAnimation = true;
                return;
            }
            else
            {
                // Recruit-assist entities leave through EnemyRecruit with priority 999; all others
                // take the grounded transition table.
                if (Enemy.IsRecruitAssistEntity())
                {
                    Enemy.IsRecruitJumpInFinish = false;
                    ChangeState<EnemyRecruit>(999);
                    return;
                }

                SetOnGroundNextState();
            }
        }

        /// <summary>
        /// Restores the gravity scale saved on entry, unlocks buttons, and clears the end-animation
        /// request so the next charge starts clean.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();



            Enemy.EntityPhysics.GravityScale = fOldGravityScale;

            Input.LockStandardButtonPress = false;

            Enemy.ForcePlayEndAnimation = false;
        }
        #endregion
    }
}
