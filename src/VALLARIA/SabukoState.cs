/*
 * Runs a boss enemy's scripted phase change, its form changes and the attacks of its Rabbit and
 * Fish forms as a set of state classes on a SabukoEntity. Each state exposes an animation name
 * built from ClassName plus a suffix, and most states turn off AI state changes on entry. Most
 * then wait in OnFixedUpdate for IsAnimFinished before chaining to the next state or handing
 * control to an entity method. The phase change runs PhaseChange, JumpToTopOfDoor, LandOnTopOfDoor
 * and TauntOnTopOfDoor, and a later JumpFromDoorToPlayer undoes what PhaseChange switched off.
 * Flags such as _CanNotGetHit, _AlwaysFaceTarget and ApplyGravity are set on entry and cleared on
 * exit, so these states rely on OnExit running.
 */
using UnityEngine;
using Rewired;
using System.Collections.Generic;
using UnityEngine.AI;

namespace VALLARIA
{
    public class SabukoState : EnemyStates
    {
        /// <summary>
        /// Casts Owner with `as`, so this is null when the owner is not a SabukoEntity; every
        /// subclass dereferences it without a check, so these states only work on a SabukoEntity.
        /// </summary>
        protected SabukoEntity Enemy
        {
            get
            {
                return Owner as SabukoEntity;
            }
        }
    }

    public class SabukoTeleportOut : SabukoState
    {
        /// <summary>
        /// The animation name is ClassName with a fixed suffix, so the entity's animator needs a
        /// state with exactly that combined name.
        /// </summary>
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "TeleportOut";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // AI state changes stay off for the whole teleport; this class has no OnExit, so
            // turning them back on is left to whatever follows FinishTeleportOut.
            Enemy.SetAIChangeState(false);
        }

        public override void OnFixedUpdate()
        {
            // No ChangeState happens here: once the animation has finished, FinishTeleportOut is
            // called on every fixed step until it moves the entity out of this state.
            if (!Enemy.IsAnimFinished())
                return;

            Enemy.FinishTeleportOut();
        }
    }

    public class SabukoTeleportIn : SabukoState
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "TeleportIn";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // Same pattern as the teleport out: AI changes stay off and FinishTeleportOut decides
            // what comes next.
            Enemy.SetAIChangeState(false);
        }

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
                return;

            Enemy.FinishTeleportIn();
        }
    }

    public class SabukoPhaseChange : SabukoState
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "PhaseChange";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Enemy.SetAIChangeState(false);

            // All enemy AI and all player controls are switched off for the cutscene; enemy AI is
            // switched back on in SabukoJumpFromDoorToPlayer.OnExit.
            CombatEnitityMainManager.GetInstance().TurnEnableAllAIOnEnemies(false);
            CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(false);

            // The health bar is swapped only when the entity is in health phase 3; in other phases
            // the bar is left unchanged.
            if (Enemy.m_HealthPhase == 3)
            {
                Enemy.ChangeHealthBar();
            }
        }

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
                return;

            // Called on each fixed step after the animation ends, until the entity leaves this
            // state.
            Enemy.JumpToTopEntranceAfterPhaseChangeAnimation();
        }
    }

    public class SabukoJumpToTopOfDoor : SabukoState
    {
        /// <summary>
        /// Start and end of the scripted jump, both captured in OnEnter.
        /// </summary>
        private Vector3 pos_Start;
        private Vector3 pos_End;
        /// <summary>
        /// Progress of the jump from 0 to 1, advanced by fSpeed per second.
        /// </summary>
        private float fCurrentPercentage = 0f;
        private float fSpeed = 1f;

        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "JumpToTopOfDoor";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // Stays true until SabukoJumpFromDoorToPlayer or SabukoChangeFormQuick_PreviousForm
            // clears it on exit.
            Enemy.bDoNotAttemptToQuickChangeToCurrentMode = true;

            // Progress is reset on every entry, so entering this state object again starts the
            // jump from pos_Start rather than at the end.
            fCurrentPercentage = 0f;

            // Gravity, air and ground control are turned off and move input is zeroed, so nothing
            // else moves the entity while OnUpdate writes its position directly.
            Enemy.EntityPhysics.ApplyGravity = false;
            Enemy.DisableAirControl();
            Enemy.DisableGroundControl();
            Enemy.SetAIChangeState(false);
            Input.Move(0, 0);

            pos_Start = Enemy.transform.position;
            pos_End = Enemy.GetPosTopOfDoor();

            // facing
            if (pos_End.x - pos_Start.x < 0)
            {
                // A zero x difference falls to the else branch, so a purely vertical jump faces
                // right.
                Enemy.Facing.SetFacingFromSign(-1);
            }
            else
            {
                Enemy.Facing.SetFacingFromSign(1);
            }

            // Progress rate per second: a duration of 0.5 gives fSpeed 2, so progress reaches 1
            // after half a second of frame time.
            fSpeed = 1f / Enemy._ChangePhase_JumpDuration;

            // The camera follows the boss during the jump.
            Enemy.CameraControl_SetWhoToFollow(SabukoEntity.CameraFollowing.Sabuko);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Progress uses Time.deltaTime in OnUpdate, so the jump advances per rendered frame,
            // not per physics step.
            fCurrentPercentage += Time.deltaTime * fSpeed;

            // Clamping keeps the curves from being evaluated past 1, so the last frame lands on
            // the curve values at 1.
            if (fCurrentPercentage >= 1.0f)
            {
                fCurrentPercentage = 1.0f;
            }

            // Calculate vectors
            Vector3 vecCurrentTargetPosition = new Vector3();
            // Each axis has its own curve, and LerpUnclamped lets curve values beyond 0 to 1
            // overshoot: with start y 0, end y 4 and a Y curve value of 1.5, y becomes 6. The
            // entity ends exactly at pos_End only if all three curves are 1 at 1.
            vecCurrentTargetPosition.x = Mathf.LerpUnclamped(pos_Start.x, pos_End.x, Enemy._ChangePhase_MoveCurveX.Evaluate(fCurrentPercentage));
            vecCurrentTargetPosition.y = Mathf.LerpUnclamped(pos_Start.y, pos_End.y, Enemy._ChangePhase_MoveCurveY.Evaluate(fCurrentPercentage));
            vecCurrentTargetPosition.z = Mathf.LerpUnclamped(pos_Start.z, pos_End.z, Enemy._ChangePhase_MoveCurveZ.Evaluate(fCurrentPercentage));

            // Update height
            Enemy.transform.position = vecCurrentTargetPosition;

            // The state changes only after the final position has been written, so the landing
            // state starts at pos_End's curve position.
            if (fCurrentPercentage >= 1.0f)
            {
                ChangeState<SabukoLandOnTopOfDoor>();
            }
        }

        /// <summary>
        /// Returns in both branches; leaving this state is driven by the progress in OnUpdate, not
        /// by the animation.
        /// </summary>
        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
                return;
        }
    }

    public class SabukoLandOnTopOfDoor : SabukoState
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "LandOnTopOfDoor";
            }
        }

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
                return;

            // After the landing animation, the taunt on top of the door follows.
            ChangeState<SabukoTauntOnTopOfDoor>();
        }
    }

    public class SabukoJumpFromDoorToPlayer : SabukoState
    {
        private Vector3 pos_Start;
        private Vector3 pos_End;
        private float fCurrentPercentage = 0f;
        private float fSpeed = 1f;

        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "JumpFromDoorToPlayer";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            fCurrentPercentage = 0f;

            Enemy.EntityPhysics.ApplyGravity = false;
            Enemy.DisableAirControl();
            Enemy.DisableGroundControl();
            Enemy.SetAIChangeState(false);

            pos_Start = Enemy.transform.position;
            // Collects every combat entity not on the Enemy team, then keeps only the Player
            // instances.
            List<CombatEntity> listPlayers = CombatEnitityMainManager.GetInstance().GetListOfCombatEntity_Excluding(TeamType.Enemy);

            List<CombatEntity> listOnlyPlayers = listPlayers.FindAll(e => e is Player);

            // With no players, the target is straight below the start at y 0.
            pos_End = pos_Start;
            pos_End.y = 0f;

            if (listOnlyPlayers.Count > 0)
            {
                // Random.Range with int arguments excludes the maximum, so the index is between 0
                // and Count - 1.
                int nRandomPlayer = Random.Range(0, listOnlyPlayers.Count);

                pos_End = listOnlyPlayers[nRandomPlayer].transform.position;
                // The landing height is forced to 0 whatever the player's height is.
                pos_End.y = 0f;
            }

            // facing
            if (pos_End.x - pos_Start.x < 0)
            {
                Enemy.Facing.SetFacingFromSign(-1);
            }
            else
            {
                Enemy.Facing.SetFacingFromSign(1);
            }

            // Uses the same duration as the jump up, so the drop takes as long as the rise.
            fSpeed = 1f / Enemy._ChangePhase_JumpDuration;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // While the hit pause is active, progress is frozen; OnFixedUpdate checks the same
            // pause.
            if (Enemy.PauseOnHit.IsPaused)
                return;

            fCurrentPercentage += Time.deltaTime * fSpeed;

            if (fCurrentPercentage >= 1.0f)
            {
                fCurrentPercentage = 1.0f;
            }

            // Calculate vectors
            Vector3 vecCurrentTargetPosition = new Vector3();
            vecCurrentTargetPosition.x = Mathf.LerpUnclamped(pos_Start.x, pos_End.x, Enemy._ChangePhase_MoveCurveX.Evaluate(fCurrentPercentage));
            // Y plays the jump up curve backwards: it interpolates from pos_End.y to pos_Start.y
            // at 1 - progress. With a curve running from 0 to 1, progress 0 gives pos_Start.y and
            // progress 1 gives pos_End.y, so the drop mirrors the rise.
            vecCurrentTargetPosition.y = Mathf.LerpUnclamped(pos_End.y, pos_Start.y, Enemy._ChangePhase_MoveCurveY.Evaluate(1f - fCurrentPercentage));
            vecCurrentTargetPosition.z = Mathf.LerpUnclamped(pos_Start.z, pos_End.z, Enemy._ChangePhase_MoveCurveZ.Evaluate(fCurrentPercentage));

            // Update height
            Enemy.transform.position = vecCurrentTargetPosition;
        }

        public override void OnFixedUpdate()
        {
            if (Enemy.PauseOnHit.IsPaused)
                return;

            // Once progress is 1, the form change is requested on each fixed step until the entity
            // leaves this state.
            if (fCurrentPercentage >= 1.0f)
            {
                Enemy.FormChangeAfterJumpDownFromTopDoor();
            }
        }

        /// <summary>
        /// Ends the phase change: the entity can be hit again, AI state changes and all enemy AI
        /// switched off by SabukoPhaseChange come back on, and the quick change flag set in
        /// SabukoJumpToTopOfDoor is cleared.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            Enemy._CanNotGetHit = false;
            Enemy.SetAIChangeState(true);
            CombatEnitityMainManager.GetInstance().TurnEnableAllAIOnEnemies(true);
            Enemy.bDoNotAttemptToQuickChangeToCurrentMode = false;
        }
    }

    public class SabukoTauntOnTopOfDoor : SabukoState
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "TauntAboveDoor";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            Enemy.SetAIChangeState(false);
            // The phase change sound plays here, and the taunt always faces left whatever the
            // positions are.
            Enemy.PlayPhaseChangeSFX();

            Enemy.Facing.FaceLeft();
        }

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
                return;

            // change to idle and spawnleaves
            Enemy.SpawnEnemies();
            ChangeState<EnemyIdle>();
        }
    }

    public class SabukoChangeFormLong : SabukoState
    {
        protected override string EnterAnim
        {
            get
            {
                // _currentForm is an enum, so its member name is appended; Forms.Fish gives
                // ClassName + "ChangeForm_Fish". _currentForm must already hold the new form on
                // entry.
                return Enemy.ClassName + "ChangeForm_" + Enemy._currentForm;
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // Gravity, air and ground control are turned off for the length of the form change
            // animation.
            Enemy.EntityPhysics.ApplyGravity = false;
            Enemy.DisableAirControl();
            Enemy.DisableGroundControl();

            Enemy.EnableVFXOnWall(true);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
                return;

            // AI changes are turned back on and the state goes to idle first, then the entity
            // picks where to move next based on its attack index.
            Enemy.SetAIChangeState(true);
            ChangeState<EnemyIdle>();
            Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy(false);
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

    public class SabukoChangeFormQuick : SabukoState
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "ChangeFormQuick_" + Enemy._currentForm;
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.EntityPhysics.ApplyGravity = false;
            Enemy.DisableAirControl();
            Enemy.DisableGroundControl();

            // The entity cannot be hit during the quick change, and OnExit restores this.
            Enemy._CanNotGetHit = true;
            Enemy.SetAIChangeState(false);
            Enemy.EnableVFXOnWall(true);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        /// <summary>
        /// This state never changes state itself; when it is left, OnExit restores ground control,
        /// hitability and AI changes.
        /// </summary>
        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
                return;
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy.EnableGroundControl();

            Enemy._CanNotGetHit = false;
            Enemy.SetAIChangeState(true);
        }
    }

    public class SabukoChangeFormQuick_PreviousForm : SabukoState
    {
        /// <summary>
        /// Latch set once an attack is chosen, so later fixed steps in this state return without
        /// choosing again; it is reset on each entry.
        /// </summary>
        private bool bStateChange = false;

        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "ChangeFormQuick_" + Enemy._currentForm;
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.EntityPhysics.ApplyGravity = false;
            Enemy.DisableAirControl();
            Enemy.DisableGroundControl();

            Enemy._CanNotGetHit = true;
            Enemy.SetAIChangeState(false);
            Enemy.EnableVFXOnWall(true);

            bStateChange = false;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
                return;

            if (bStateChange == true)
            {
                return;
            }
            else
            {
                // set do previous attack number
                int nChosenAttackNumber = Enemy._DoPreviousAttack_AttackNumber;

                // make sure in range
                if (nChosenAttackNumber < 0 || nChosenAttackNumber >= 2)
                {
                    nChosenAttackNumber = Random.Range(0, 2);
                }

                switch (Enemy._currentForm)
                {
                    // from rabit mirage to fish
                    case SabukoEntity.Forms.Fish:
                        {
                            // Fish rain is allowed only while no entry of mAllAttackToIgnore is
                            // Heavy; one Heavy entry blocks it.
                            bool bCanUseFisRain = true;

                            // only 1 bit of it can work to be Fish rain (0)
                            for (int i = 0; i < Enemy.mAllAttackToIgnore.Length; i++)
                            {
                                if (Enemy.mAllAttackToIgnore[i] == AI_MoveToAttackRange.AttackType.Heavy)
                                {
                                    bCanUseFisRain = false;
                                }
                            }

                            // Attack 0 with fish rain allowed starts the rain; attack 1, or attack
                            // 0 with Heavy ignored, starts the fish stream.
                            if (nChosenAttackNumber == 0 && bCanUseFisRain)
                            {
                                ChangeState<Sabuko_FishRain_JumpingUp>();
                            }
                            else
                            {
                                ChangeState<Sabuko_FishStream>();
                            }
                        }
                        break;
                    // Rabbit attack 0 starts the mirage teleport; attack 1 sets CurrentMove to the
                    // "SabukoJumpToWall" move before changing state, so the move is already set
                    // when EnemyWallJumpMove is entered.
                    case SabukoEntity.Forms.Rabbit:
                        {
                            if (nChosenAttackNumber == 0)
                            {
                                ChangeState<Sabuko_RabbitMarage_TeleportOut>();
                            }
                            else
                            {
                                Enemy.CurrentMove = Enemy.CharacterDescription.Moves["SabukoJumpToWall"];
                                ChangeState<EnemyWallJumpMove>();
                            }
                        }
                        break;
                }

                // For a form with no case, no state is chosen and the latch still closes, so this
                // state stays active until something else changes it.
                bStateChange = true;
            }

        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy.EnableGroundControl();

            Enemy._CanNotGetHit = false;
            Enemy.SetAIChangeState(true);

            // Clears the flag set when the phase change began, so quick changes to the current
            // form can be attempted again.
            Enemy.bDoNotAttemptToQuickChangeToCurrentMode = false;
        }
    }

    public class SabukoChangeFormQuick_BackToCurrentForm : SabukoState
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "ChangeFormQuick_" + Enemy._currentForm;
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.EntityPhysics.ApplyGravity = false;
            Enemy.DisableAirControl();
            Enemy.DisableGroundControl();

            Enemy._CanNotGetHit = true;
            Enemy.SetAIChangeState(false);
            Enemy.EnableVFXOnWall(true);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
                return;

            // Returning to the current form just ends in idle once the animation finishes.
            ChangeState<EnemyIdle>();
        }

        public override void OnExit()
        {
            base.OnExit();
            Enemy.EnableGroundControl();

            Enemy._CanNotGetHit = false;
            Enemy.SetAIChangeState(true);
        }
    }

    // Rabbit
    public class Sabuko_RabbitMarage_TeleportOut : SabukoState
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "RabbitMirage_Start";
            }
        }

        public override void OnEnter()
        {
            // Idle is requested before base.OnEnter, so whatever the base entry does runs after
            // it.
            Enemy.PlayAnimation(Enemy.ClassName + "Idle");

            base.OnEnter();

            Enemy.SetAIChangeState(false);

            Enemy._CanNotGetHit = true;

            Enemy.SetAIChangeState(false);
            // Forces the AI into its idle state in addition to blocking AI state changes.
            Enemy.AI_ChangeState_NonStandard<AI_Idle>();
        }

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
                return;

            // Called on each fixed step after the start animation, until the entity leaves this
            // state.
            Enemy.TeleportInRabbitMarage();
        }

        public override void OnExit()
        {
            base.OnExit();

            // Resets animator layer 1 to its "EmptyStartState" when the teleport out ends.
            Enemy.Animator.Play("EmptyStartState", 1);

            Enemy._CanNotGetHit = false;
        }
    }

    public class Sabuko_RabbitMarageTeleportIn : SabukoState
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "RabbitMirage_Phasing";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.SetAIChangeState(false);

            Enemy._CanNotGetHit = true;
        }

        public override void OnFixedUpdate()
        {
            // World x 1 splits the two sides: at x 3 the entity faces left, at x 0.5 it faces
            // right. Facing is set before the animation check, so it updates on every fixed step.
            if (Enemy.transform.position.x > 1f)
            {
                Enemy.Facing.FaceLeft();
            }
            else
            {
                Enemy.Facing.FaceRight();
            }

            if (!Enemy.IsAnimFinished())
                return;

            ChangeState<Sabuko_RabbitMarageWaiting>();
        }

        public override void OnExit()
        {
            base.OnExit();
            Enemy._CanNotGetHit = false;
        }
    }

    public class Sabuko_RabbitMarageWaiting : SabukoState
    {
        /// <summary>
        /// The default of 4 seconds is replaced on entry by mRabbitMirage_WaitTime.
        /// </summary>
        private float _TimeToWait = 4f;

        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "RabbitMirage_Idle";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.SetAIChangeState(false);

            _TimeToWait = Enemy.mRabbitMirage_WaitTime;
            // Blocking is suppressed while the mirage waits, and OnExit clears this.
            Enemy._DoNotAttemptToBlock = true;
        }

        public override void OnFixedUpdate()
        {
            if (Enemy.transform.position.x > 1f)
            {
                Enemy.Facing.FaceLeft();
            }
            else
            {
                Enemy.Facing.FaceRight();
            }

            // Counts down in physics steps: a wait of 2 with a fixed step of 0.02 lasts 100 steps.
            _TimeToWait -= Time.fixedDeltaTime;

            if (_TimeToWait <= 0f)
            {
                ChangeState<Sabuko_RabbitMarageAttackStart>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            Enemy.SetAIChangeState(true);

            // Leaving the wait also triggers the mirage location controller's teleport out.
            Enemy._rabbitMirageLocationController.DoTeleportOut();
            Enemy._DoNotAttemptToBlock = false;
        }
    }

    public class Sabuko_RabbitMarageAttackStart : SabukoState
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "RabbitMirage_AttackStart";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.SetAIChangeState(false);

            Enemy._CanNotGetHit = true;
        }

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
                return;

            ChangeState<Sabuko_RabbitMarageAttackLoop>();
        }

        public override void OnExit()
        {
            base.OnExit();
            Enemy.SetAIChangeState(true);
            Enemy._CanNotGetHit = false;
        }
    }

    /// <summary>
    /// Derives from EnemyAttack, not SabukoState, so Enemy is the base type here and the
    /// SabukoEntity cast is kept in sabukoEntity.
    /// </summary>
    public class Sabuko_RabbitMarageAttackLoop : EnemyAttack
    {
        private SabukoEntity sabukoEntity;
        private Vector3 vec3_direction;
        /// <summary>
        /// Safety timeout for the attack loop; the field starts at 5 but OnEnter sets it to 3
        /// seconds.
        /// </summary>
        private float fDebug_Countdown = 5f;

        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "RabbitMirage_AttackLoop";
            }
        }

        public override void OnEnter()
        {
            sabukoEntity = Enemy as SabukoEntity;
            // CurrentMove is looked up by the same name as the animation and set before
            // base.OnEnter runs.
            Enemy.CurrentMove = Enemy.CharacterDescription.Moves[EnterAnim];
            base.OnEnter();

            Enemy.SetAIChangeState(false);

            Enemy._CanNotGetHit = true;

            // calculate direction
            List<CombatEntity> _playersAlive = CombatEnitityMainManager.GetInstance().GetListOfPlayers(true);
            // With no living players, the direction is the velocity of the controller's selected
            // location as it stands. Otherwise it is a flat unit vector toward a random player:
            // self (0,2,0) and player (4,0,3) give (4,-2,3), then (4,0,3) with y zeroed, then
            // (0.8,0,0.6).
            if (_playersAlive.Count <= 0)
            {
                vec3_direction = sabukoEntity._rabbitMirageLocationController.GetVelocityOfSelectedLocation();
            }
            else
            {
                int randPlayerIndex = Random.Range(0, _playersAlive.Count);
                vec3_direction = _playersAlive[randPlayerIndex].transform.position - Enemy.transform.position;
                vec3_direction.y = 0f;
                vec3_direction.Normalize();
            }

            // Clears any earlier end signal so the loop does not end on its first frame.
            sabukoEntity.mRabbitMirage_HitEnd = false;

            fDebug_Countdown = 3f;

            // Turns off drag on the per-frame velocity, so the dash speed stays constant; OnExit
            // restores it.
            sabukoEntity._DoNotApplyDragWhenAddingVelocityPerFrame = true;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Set every frame: with a unit direction the speed equals
            // mRabbitMirage_AttackMovementSpeed; with the fallback direction it is scaled by that
            // velocity's length.
            sabukoEntity.addingVelocityPerFrame = vec3_direction * sabukoEntity.mRabbitMirage_AttackMovementSpeed;

            // The loop ends when something sets mRabbitMirage_HitEnd, or when the 3 second
            // countdown below runs out, whichever comes first.
            if (sabukoEntity.mRabbitMirage_HitEnd)
            {
                ChangeState<Sabuko_RabbitMarageAttackEnd>();
            }

            // debug
            // when hit as player I letting current do not stop at the end 
            fDebug_Countdown -= Time.deltaTime;
            if (fDebug_Countdown <= 0d)
            {
                ChangeState<Sabuko_RabbitMarageAttackEnd>();
            }
        }

        /// <summary>
        /// Overridden without calling base, so EnemyAttack's fixed update logic does not run during
        /// the loop.
        /// </summary>
        public override void OnFixedUpdate()
        {
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy.SetAIChangeState(true);

            Enemy._CanNotGetHit = false;
            sabukoEntity.mRabbitMirage_HitEnd = false;
            sabukoEntity._DoNotApplyDragWhenAddingVelocityPerFrame = false;
        }
    }

    public class Sabuko_RabbitMarageAttackEnd : SabukoState
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "RabbitMirage_AttackEnd";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.SetAIChangeState(false);

            // The end animation can be hit, unlike the loop before it.
            Enemy._CanNotGetHit = false;
        }

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
                return;

            ChangeState<EnemyIdle>();
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy.SetAIChangeState(true);

            Enemy._CanNotGetHit = false;
        }
    }

    // Fish
    public class Sabuko_FishRain_JumpingUp : SabukoState
    {
        private FishRainController _fishRainController;
        private Vector3 mVec3_Start, mVec3_End;

        private float fPercentage;
        private float fSpeed = 1f;

        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "Jump_FishRain";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.SetAIChangeState(false);
            Enemy.AI_ChangeState_NonStandard<AI_Idle>();

            Enemy._CanNotGetHit = true;

            mVec3_Start = Enemy.transform.position;
            _fishRainController = Enemy._fishRainController;
            // The end point comes from the fish rain controller, and so does the jump duration
            // below.
            mVec3_End = _fishRainController.GetJumpLocation();

            if (mVec3_Start.x <= mVec3_End.x)
            {
                Enemy.Facing.FaceRight();
            }
            else
            {
                Enemy.Facing.FaceLeft();
            }

            fPercentage = 0f;
            fSpeed = 1f / _fishRainController.mJumpDuration;

            Enemy.EntityPhysics.ApplyGravity = false;

            // Automatic facing is turned off so the facing set in this state is not overridden;
            // IsGrounded is cleared since the entity leaves the ground.
            Enemy._AlwaysFaceTarget = false;

            Enemy.IsGrounded = false;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Facing is reapplied every frame toward mVec3_End; equal x faces right.
            if (mVec3_Start.x <= mVec3_End.x)
            {
                Enemy.Facing.FaceRight();
            }
            else
            {
                Enemy.Facing.FaceLeft();
            }

            fPercentage += Time.deltaTime * fSpeed;

            // Vector3.Lerp clamps its parameter, so x and z stop at the end point even if progress
            // passes 1 on the last frame; y is replaced by the curve value below.
            Vector3 vecCurrentTargetPosition = Vector3.Lerp(mVec3_Start, mVec3_End, fPercentage);

            // control jump height
            float fCurrentPositionY = Mathf.LerpUnclamped(mVec3_Start.y, mVec3_End.y, _fishRainController.mCurve_JumpY.Evaluate(fPercentage));

            vecCurrentTargetPosition.y = fCurrentPositionY;

            // Update height
            Enemy.transform.position = vecCurrentTargetPosition;

            // There is no clamp here, so the state changes on the first frame progress reaches or
            // passes 1.
            if (fPercentage >= 1f)
            {
                ChangeState<Sabuko_FishRain_DoingAttack>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy._CanNotGetHit = false;

            // Gravity is restored on exit, but SabukoFishRain_DoingAttack turns it off again on
            // entry and zeroes vertical velocity.
            Enemy.EntityPhysics.ApplyGravity = true;

            Enemy._AlwaysFaceTarget = true;

            Enemy.SetAIChangeState(true);
        }
    }

    public class Sabuko_FishRain_DoingAttack : SabukoState
    {
        private FishRainController _fishRainController;
        private Vector3 mVec3_Start, mVec3_End;

        private float fPercentage;
        private float fSpeed = 1f;

        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "FishRain";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.SetAIChangeState(false);

            Enemy.EntityPhysics.ApplyGravity = false;
            // Vertical velocity is zeroed so the entity holds its height when the rain attack
            // starts.
            Enemy.EntityPhysics.SetVelocityY(0f);

            Enemy._AlwaysFaceTarget = false;

            Enemy.IsGrounded = false;
        }

        public override void OnFixedUpdate()
        {
            // Waits for IsGrounded, which OnEnter cleared, so the state only ends after a new
            // landing.
            if (Enemy.IsGrounded)
            {
                // When the entity starts a quick attack after landing, that takes over and nothing
                // else runs here.
                if (Enemy.DoQuickAttackAfterWaterRainLanding())
                    return;

                // landed
                Enemy.mNavMeshAgent.ResetPath();

                if (Input.Block)
                {
                    ChangeState<EnemyBlock>();
                }
                else if (Enemy.CanWalk())
                {
                    ChangeState<EnemyWalk>();
                }
                else
                {
                    ChangeState<EnemyIdle>();
                }
            }
        }

        public override void OnExit()
        {
            Enemy.SetAIChangeState(true);

            Enemy._CanNotGetHit = false;

            Enemy.EntityPhysics.ApplyGravity = true;

            Enemy._AlwaysFaceTarget = true;

            // Air attacks are turned off after the rain attack.
            Enemy.CanAirAttack = false;

            Enemy.SetAIChangeState(true);
        }
    }

    public class Sabuko_FishRain_Falling : SabukoState
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "Fall";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // Only upward velocity is cleared, so a falling entity keeps its fall speed.
            if (Enemy.EntityPhysics.Velocity.y > 0)
            {
                Enemy.EntityPhysics.SetVelocityY(0f);
            }

            Enemy.CanAirAttack = false;

            // The entity cannot be recruited while falling.
            Enemy._CanBeRecruted = false;

            Enemy.SetAIChangeState(false);
        }

        public override void OnUpdate()
        {
            // Checks landing every frame in OnUpdate, with the same follow-up order as the rain
            // attack: quick attack, then block, walk or idle.
            if (!Enemy.IsGrounded)
                return;

            if (Enemy.DoQuickAttackAfterWaterRainLanding())
                return;

            // landed
            Enemy.mNavMeshAgent.ResetPath();

            if (Input.Block)
            {
                ChangeState<EnemyBlock>();
            }
            else if (Enemy.CanWalk())
            {
                ChangeState<EnemyWalk>();
            }
            else
            {
                ChangeState<EnemyIdle>();
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy.CanAirAttack = false;

            Enemy.SetAIChangeState(true);
        }
    }

    public class Sabuko_FishStream : SabukoState
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "FishStream";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // Automatic facing is off during the stream, so the entity keeps its facing from the
            // start of the attack; OnExit turns it back on.
            Enemy._AlwaysFaceTarget = false;

            Enemy.SetAIChangeState(false);
            Enemy.AI_ChangeState_NonStandard<AI_Idle>();
        }

        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
                return;

            // after attack state, if idle not called, enemy will keep attacking
            ChangeState<EnemyIdle>();
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy._AlwaysFaceTarget = true;

            Enemy.SetAIChangeState(true);
        }
    }

    public class Sabuko_DragonInferno : SabukoState
    {
        /// <summary>
        /// Latch so the quick attack check and the change to idle happen once after the animation
        /// ends; it is reset on entry.
        /// </summary>
        private bool bChangingState = false;
        private int nFacing = 1;
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "DragonInferno";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Enemy.SetAIChangeState(false);
            Enemy.AI_ChangeState_NonStandard<AI_Idle>();

            bChangingState = false;

            Enemy._AlwaysFaceTarget = false;
        }


        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
                return;

            if (bChangingState)
                return;

            bChangingState = true;

            // When a quick attack follows the inferno, it takes over; the latch stays set, so this
            // state does nothing more on later fixed steps.
            if (Enemy.DoQuickAttackAfterInferno())
                return;

            ChangeState<EnemyIdle>();
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy.SetAIChangeState(true);

            Enemy._AlwaysFaceTarget = true;
        }
    }

    public class Sabuko_DragonFireWall : SabukoState
    {
        protected override string EnterAnim
        {
            get
            {
                return Enemy.ClassName + "DragonFireWall";
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // Automatic facing is turned off during the fire wall, then turned back on in OnExit.
            Enemy._AlwaysFaceTarget = false;

            Enemy.SetAIChangeState(false);
            Enemy.AI_ChangeState_NonStandard<AI_Idle>();
        }


        public override void OnFixedUpdate()
        {
            if (!Enemy.IsAnimFinished())
                return;

            // Returns to idle once the fire wall animation finishes.
            ChangeState<EnemyIdle>();
        }

        public override void OnExit()
        {
            base.OnExit();

            Enemy.SetAIChangeState(true);

            Enemy._AlwaysFaceTarget = true;
        }
    }


}
