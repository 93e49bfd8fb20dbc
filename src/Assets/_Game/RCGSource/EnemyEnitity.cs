/*
 * Runs an enemy fighter on top of CombatEntity using two state machines. The body machine (Fsm,
 * via ChangeState) plays moves and hit reactions. The AI brain (FsmAIBrain) decides what to do
 * next, and two enable flags gate its state changes. ForceAwake builds the brain, the ground and
 * air controllers and the attack-collider listeners once. Start then applies act-based stats and
 * picks the first idle state. Each frame drives animator parameters, anti-infinite tracking and
 * two fail-safes that free stuck bounce and ground-hit states. Hits pass through block and dodge
 * rolls and the React overrides, and recruit assists spend assist health instead of stamina.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using DG.Tweening;
using NaughtyAttributes;
using TMPro;
using RalleLio;
using UnityEngine;
using UnityEngine.Events;
using Rewired;
using VALLARIA;

namespace VALLARIA
{
	/// <summary>
	/// A combat entity specifically for enemies.
	/// </summary>
	public class EnemyEnitity : CombatEntity
	{
        #region STATIC ENEMIES
        /// <summary>
        /// When set, Start puts the enemy into a passive idle state instead of EnemyIdle, and
        /// TransitionToActiveIdle becomes able to wake it.
        /// </summary>
        [BoxGroup("STATIC ENEMIES")]
        [SerializeField]
        public bool _StartAsPassiveIdle;

        [BoxGroup("STATIC ENEMIES")]
        [SerializeField]
        private bool _FreezeAnIdleAnimation;

        /// <summary>
        /// Returned unchanged by GetStartFrameTime; nothing in this class reads the value itself.
        /// </summary>
        [BoxGroup("STATIC ENEMIES")]
        [SerializeField]
        private Vector2 _StartFrameTime;

        /// <summary>
        /// Only read when _StartAsPassiveIdle is set: true starts in the passive-to-active
        /// transition state, false in the passive loop.
        /// </summary>
        [BoxGroup("STATIC ENEMIES")]
        [SerializeField]
		private bool SetToActiveOnStart;

		/// <summary>
		/// Values above zero are appended to the passive clip name built in Start; zero or less
		/// uses the bare clip name.
		/// </summary>
		[BoxGroup("STATIC ENEMIES")]
        [SerializeField]
        private int _PassiveAnimationIndex;

        /// <summary>
        /// Reports the _FreezeAnIdleAnimation flag; Start reads _StartAsPassiveIdle directly
        /// instead of calling this.
        /// </summary>
        public bool GetStartAsPassiveIdleAnimation()
		{
			return _FreezeAnIdleAnimation;
		}

		public Vector2 GetStartFrameTime()
		{
			return _StartFrameTime;
		}

		public int GetPassiveAnimationIndex()
		{
			return _PassiveAnimationIndex;
		}

		/// <summary>
		/// Has no effect unless the enemy was configured to start passive, so active enemies are
		/// never pushed into the transition state.
		/// </summary>
		[ButtonAttribute]
		public void TransitionToActiveIdle()
		{
			if (_StartAsPassiveIdle)
			{
				ChangeState<EnemyPassiveIdle_Transition>();
			}
		}
		#endregion

		#region Toggle
		/// <summary>
		/// Exposed for other code to read; this class does not consult it.
		/// </summary>
		[BoxGroup("STATIC ENEMIES")]
		public bool _Passive_FailSafeOn = true;
		
		[BoxGroup("Toggle")]
		public bool _UseAntiAir;
		
		[BoxGroup("Toggle")]
		public bool _AlwaysFaceTarget = true;
		
		[BoxGroup("Toggle")]
		public bool _AlwaysEngageTargetDirectly;

		public bool DEBUG_ShowDebugInfo
		{
			get { return true; }
			set { }
		}

		/// <summary>
		/// Filled in ForceAwake with every SpriteComponent in the children, inactive ones included;
		/// SetColor tints this whole set.
		/// </summary>
		public SpriteComponent[] mSprites { get; set; }

		/// <summary>
		/// Lets CustomFixedMove turn off physics drag on frames where an extra velocity is added.
		/// </summary>
		public bool _DoNotApplyDragWhenAddingVelocityPerFrame { get; set; }

		public bool _DoNotAttemptToBlock { get; set; }

		public bool _CanBeRecruted { get; set; }

		/// <summary>
		/// One-shot latch: once the begging check has passed and stunned the enemy, later checks
		/// return false.
		/// </summary>
		private bool _HasStunAtBelow15PercentAndOnlyLeft { get; set; }

		/// <summary>
		/// Passes only for a non-boss enemy that is alone on its team and not zombie-named, is
		/// under a quarter of starting stamina and is allowed to beg. Passing also latches and
		/// force-stuns it. With no ScreenLock the manager's last-enemy test decides; with one, any
		/// second entity in the team list blocks begging.
		/// </summary>
		public bool CanBeBeggingAt15PercentBelowHealth()
		{
			if (_HasStunAtBelow15PercentAndOnlyLeft)
			{
				return false;
			}

			if (this is BossBaseEntity)
			{
				return false;
			}

			if (ScreenLock.Instance == null)
			{
				if (!CombatEnitityMainManager.GetInstance().LastEnemyInScene(this.Team.TeamType))
				{
					return false;
				}
			}
			else if (CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(this.Team.TeamType).Count > 1)
			{
				return false;
			}

			if (ClassName.StartsWith("Zombie"))
			{
				return false;
			}

			// With StartingStamina 100 the threshold is 25: Stamina 24 can beg, while Stamina 25
			// returns false here.
			float fBeggingThreshold = 0.25f * StartingStamina;
			if (fBeggingThreshold <= Stamina)
			{
				return false;
			}

			if (_WillNotBeg)
			{
				return false;
			}

			// The latch is set before the stun, so the stun and the true result happen at most
			// once per enemy.
			_HasStunAtBelow15PercentAndOnlyLeft = true;
			Stun.ForceStun(true);
			return true;
		}

		/// <summary>
		/// When set, SetActStat zeroes the XP and cuts the coin value to 0.25, and RunDropTable
		/// drops nothing.
		/// </summary>
		public bool _NoExpLowCash { get; set; }
		#endregion

		#region Movement

		[Header("Movement")]
		public float WalkSpeed = 3;
		public float RunSpeed = 4;
		public float SuperJumpSpeed = 7;
		public float SpeedZPercent = 0.5f;
		public float JumpImpulse = 18f;
		/// <summary>
		/// Indexed by enum_JumpImpulse through SetJumpImpulse; the order must stay Navigation,
		/// Attack, SuperJump to match the enum.
		/// </summary>
		[SerializeField, BoxGroup("Jump")]
		private float[] JumpImpulseValues = new float[] { 18f, 14f, 25f };

		/// <summary>
		/// A one-frame velocity boost: CustomFixedMove adds it to FrameVelocity and then clears it,
		/// so callers must set it again each fixed step.
		/// </summary>
		public Vector3 addingVelocityPerFrame;

		[BoxGroup("Jump")]
		public float _JumpInputAttackOverride = -1f;

		/// <summary>
		/// Running states and the off-screen run-in use RunSpeed, and the AI super jump uses
		/// SuperJumpSpeed. Everything else walks at WalkSpeed scaled by the athletic-top equip
		/// effect.
		/// </summary>
		public float WalkRunSpeed
		{
			get
			{
				if (Fsm.IsCurrentState<EnemyRun>() || Fsm.IsCurrentState<EnemyObjectCarryRun>() || FsmAIBrain.IsCurrentState<AI_RunInFromOffscreen_Jump>())
				{
					return RunSpeed;
				}

				if (FsmAIBrain.IsCurrentState<AI_SuperJump>())
				{
					return SuperJumpSpeed;
				}

				return WalkSpeed * PlayerEquipEffectManager.Instance.AthleticTopEffect(this);
			}
		}

		public AirControl GetAirControl()
		{
			return _airControl;
		}
		
		#endregion
		
		#region Stats

		/// <summary>
		/// Shared timer for the body states; OnCollisionEnter zeroes it to end a charge attack when
		/// the enemy meets a side surface.
		/// </summary>
		public float _CountdownInState;

        #region Combat

        [BoxGroup("Combat")]
        [SerializeField]
        public bool _WillNotBeg;

        [BoxGroup("DifficultyType-------------------")]
        public enumDifficultyType _DifficultyType = enumDifficultyType.Normal;
        /// <summary>
        /// SetActStat scales stats by this value: Tough multiplies by 1.5, Nightmare by 2, and
        /// Normal leaves them as they are.
        /// </summary>
        public enum enumDifficultyType
        {
            Normal,
            Tough,
            Nightmare
        }

        #endregion

		[BoxGroup("Stats")]
		public CombatEnitityMainManager.EnemyClassType ClassType;

		/// <summary>
		/// Separate from the spawn controller on CombatEnitityMainManager, which is the one Start
		/// and OnDestroy wire to onBeggingOrDeath.
		/// </summary>
		public EnemySpawnController mEnemySpawnController;
		#endregion

		#region Defeated FX
		[BoxGroup("Defeated")]
		public bool _PlayBlinkingDefeat = true;
		/// <summary>
		/// With the blinking defeat enabled, ChangeToLieState sends a defeated enemy to the
		/// blink-out state instead of the normal lie state.
		/// </summary>
		[BoxGroup("Defeated")]
		public float _DefeatedBlinkRate = 0.5f;
		[BoxGroup("Defeated")]
		public int _DeafeatedBlinkCount = 10;
		/// <summary>
		/// Coin budget in currency units that SpawnCoin splits into coin stacks. SetActStat can
		/// rescale it, rounding down to a multiple of 0.25.
		/// </summary>
		[BoxGroup("Defeated")]
		public float _ValueOfCoinsDropped = 3.75f;
		#endregion
		
		#region Jump
		[BoxGroup("Jump")]
		public AnimationCurve AnimationCurveJumpToTheSideY;
		
		private GroundControl _groundControl;
		private AirControl _airControl;
		#endregion

		[BoxGroup("---Lie---")]
		public float _LieDownTime = 1f;
		public bool _CanDoGetupAttack = false;
		
		#region AI Settings

		/// <summary>
		/// Limited to -1, 0 or 1 in the inspector, matching the sign convention that Facing uses.
		/// </summary>
		[BoxGroup("AI Settings")]
		[Range(-1, 1)]
		public int _ForceFacingOnIdle = 0;

		[BoxGroup("AI Settings")]
		public AISetting _AISetting;

		/// <summary>
		/// An AttackType list meant to be skipped by the AI; nothing in this class reads it.
		/// </summary>
		[BoxGroup("AI Settings")]
		public AI_MoveToAttackRange.AttackType[] mAllAttackToIgnore;

		[BoxGroup("AI Settings")]
		public float fDistanceFromTargetCalculation = 0f;

		[BoxGroup("AI Settings")]
		public EnemyNavMeshAgent mNavMeshAgent = null;

		/// <summary>
		/// Set by ChangeState_GoToTargetBaseOnIndexOfAttackBy, and read from other attackers to
		/// decide which side of the target to take.
		/// </summary>
		[HideInInspector]
		public bool IsEngageWithTarget;

		[BoxGroup("AI Settings RuntimeChange")]
		public float WaitBeforeMovingStart = 1f;

		public float _TimeInIdle;

		public float Countdown_AttackTime { get; set; }

		public bool IsAggressive { get; set; }

		public bool HasHitTarget { get; set; }

		public float TimeSinceLastPickup { get; set; }

		public bool IsAttackingTarget { get; set; }

		/// <summary>
		/// Reads fall back to mTargetNext while mTarget is null, but writes set only mTarget, so
		/// setting null exposes the queued next target.
		/// </summary>
		public CombatEntity _target
		{
			get
			{
				if (mTarget == null)
				{
					return mTargetNext;
				}
				return mTarget;
			}
			set
			{
				mTarget = value;
			}
		}

		public bool IsLeftOfTarget { get; set; }

		public Fsm_AIBrain FsmAIBrain { get; private set; }

		public bool IsPrimaryAttacker { get; set; }
		#endregion
		
		#region Defeated
		[BoxGroup("Defeated")]
		public GameObject _CoinsWhenDefeated;
		[BoxGroup("Defeated")]
		public DropTable _DeathDropTable;
		[BoxGroup("Defeated")]
		[SerializeField]
		public Collider _Collider_Defense;
		/// <summary>
		/// Recorded in DeathEvent only when the killing blow came from a Player; RunDropTable needs
		/// it to roll drops.
		/// </summary>
		protected Player _PlayerKiller;
		#endregion

		#region AI_Settings Runtime Change
		[BoxGroup ("AI Settings RuntimeChange")]
		public CombatEnitityMainManager.HowToEnter _HowToMoveAtSpawn;
		#endregion

		#region FOR_DEVELOPEMENT
		[HideInInspector]
		public CombatEntity mTarget;
		[HideInInspector]
		public CombatEntity mTargetNext;
		#endregion

		[Header("Door Spawn")]
		public Color mColorAfterDoorSpawn;
		public float mFadeSpeedDoorSpawn = 1f;

		#region Tutorials
		[BoxGroup("Tutorials")]
		[SerializeField]
		private RCG_Event _recruitBeggingTutorialEvent = null;
		[BoxGroup("Tutorials")]
		[SerializeField]
		private GameObject _recruitBeggingTutorial = null;

		[BoxGroup("Tutorials")]
		[SerializeField]
		private RCG_Event _recruitGrabTutorialEvent = null;
		[BoxGroup("Tutorials")]
		[SerializeField]
		private GameObject _recruitGrabTutorial = null;
		
		[BoxGroup("Tutorials")]
		[SerializeField]
		private RCG_Event _recruitGroggyTutorialEvent = null;
		[BoxGroup("Tutorials")]
		[SerializeField]
		private GameObject _recruitGroggyTutorial = null;
		#endregion

		/// <summary>
		/// Cached in ForceAwake and used to tell own-team colliders from enemies in the attack
		/// callback and when firing projectiles.
		/// </summary>
		private Team mTeam;
		protected EnemyInput mInput;

		protected CollisionResponse[] mAllCollisionResponse = null;
		/// <summary>
		/// Guard so the setup in ForceAwake runs once even when another component calls it before
		/// Unity's Awake.
		/// </summary>
		private bool bAwakeSetup = false;

		#region Awake
		/// <summary>
		/// The block coroutine handle is cleared first, so BlockEvent starts a new block hold
		/// rather than counting hits against a stale coroutine.
		/// </summary>
		protected override void Awake()
		{
			m_CoBlockWaitRelease = null;
			ForceAwake();

			if (bDummy_AlwaysJumping)
			{
				FsmAIBrain.ChangeState<AI_DebugDummy>();
			}
		}

		[BoxGroup("AI Settings")]
		public bool bDummy_AlwaysJumping = false;

		/// <summary>
		/// Builds the AI brain, controllers, inputs and collider hooks, and calls base.Awake inside
		/// the guard. Anything reading FsmAIBrain, mSprites or the controllers before this has run
		/// sees null.
		/// </summary>
		public void ForceAwake()
		{
			if (bAwakeSetup == false)
			{
				bAwakeSetup = true;
				base.Awake();

				antiInfinite = new AntiInfinite(this);
				mTeam = GetComponent<Team>();
				Init_fsm_AiBrain();
				CombatInput = GetComponent<EnemyInput>() as EnemyInput;

				_groundControl = new GroundControl(this);
				_airControl = new AirControl(this);

				mSprites = GetComponentsInChildren<SpriteComponent>(true);
				mInput = GetComponent<EnemyInput>();

				if (mNavMeshAgent != null)
				{
					mNavMeshAgent.InitFromEnemyEntity(this);
				}

				// Only children whose GameObject name starts with "AttackCollider" are hooked.
				// Their listener lists are cleared first, so a second registration cannot stack
				// callbacks.
				mAllCollisionResponse = GetComponentsInChildren<CollisionResponse>(true);
				for (int i = 0; i < mAllCollisionResponse.Length; i++)
				{
					if (mAllCollisionResponse[i].name.StartsWith("AttackCollider"))
					{
						mAllCollisionResponse[i].m_Action_Collision.RemoveAllListeners();
						mAllCollisionResponse[i].m_Action_Collision.AddListener(AttackColliderOnCollision_Callback);
					}
				}
			}
		}

		/// <summary>
		/// During a charge attack, a contact normal with more than 0.1 horizontal component counts
		/// as hitting a wall and ends the charge.
		/// </summary>
		protected override void OnCollisionEnter(Collision inCollision)
		{
			base.OnCollisionEnter(inCollision);
			if (Fsm.IsCurrentState<EnemyChargeAttack>())
			{
				if (Mathf.Abs(inCollision.contacts[0].normal.x) > 0.1f)
				{
					_CountdownInState = 0f;
				}
			}
		}

		/// <summary>
		/// The lying-change callback is subscribed here, once per entity, because ForceAwake's
		/// guard keeps this from running twice.
		/// </summary>
		private void Init_fsm_AiBrain()
		{
			FsmAIBrain = Fsm_AIBrain.Init_AIBrain(this);
			
			mAction_IsLyingChange += IsLyingChange_callback;

			AI_ChangeState<AI_Idle>();
		}

		/// <summary>
		/// Both flags must be true: one belongs to the entity itself and the other is toggled by
		/// CombatEnitityMainManager.
		/// </summary>
		public bool GetEnableAIChangeState()
		{
			if (!bEnableAIChangeState)
			{
				return false;
			}

			if (!bEnableAIChangeState_CombatEntityMainManager)
			{
				return false;
			}
			return true;
		}
		
		public void SetAIChangeState( bool inEnable = true )
		{
			bEnableAIChangeState = inEnable;
		}
		
		public void SetAIChangeState_CombatEntityMainManager( bool inEnable )
		{
			bEnableAIChangeState_CombatEntityMainManager = inEnable;
		}
		
		[BoxGroup("AI Settings")]
		public bool bEnableAIChangeState = true;
		
		[BoxGroup("AI Settings")]
		public bool bEnableAIChangeState_CombatEntityMainManager = true;

		/// <summary>
		/// Test if this character can change state using AI IState. Use this instead of FsmAIBrain.ChangeState<T>() (Replace the FsmAIBrain.ChangeState<T>() function with this when developing)
		/// </summary>
		/// <typeparam name="T"></typeparam>
		public virtual void AI_ChangeState<T>(int priority = -1) where T : IState, new()
		{
			// Silently drops the request when either enable flag is off, which is how recruits and
			// manager-paused enemies keep their current AI state.
			if (GetEnableAIChangeState() == false)
			{
				return;
			}

			FsmAIBrain.ChangeState<T>(priority);
		}

		/// <summary>
		/// Skips both enable flags; used by forced attacks and the super jump, which must run even
		/// while normal AI changes are locked.
		/// </summary>
		public virtual void AI_ChangeState_NonStandard<T>(int priority = -1) where T : IState, new()
		{
			FsmAIBrain.ChangeState<T>(priority);
		}
		#endregion

		/// <summary>
		/// A puppet master throws when its move is a throw and otherwise does a master attack, at
		/// priority 1010. The other branches use 1005. Air or climbing takes precedence over charge
		/// and wall-jump moves.
		/// </summary>
		protected override void ChangeToAttackState()
		{
			if (Puppet.IsMaster)
			{
				/// Master Attack
				if (CurrentMove is ThrowMoveDescription)
				{
					ChangeState<EnemyMasterThrow>(1010);
					// The slave is switched to its thrown reaction right after the master enters
					// the throw state.
					Puppet.Slave.Thrown();

				}
				else
				{
					ChangeState<EnemyMasterAttack>(1010);
				}
			}
			else if (CanAirAttack || Climb.IsClimbing)
			{
				ChangeState<EnemyJumpAttack>(1005);
			}
			else if (CurrentMove is ChargeMoveDescription)
			{
				ChangeState<EnemyChargeAttack>(1005);
			}
			else if (CurrentMove is WallJumpMoveDescription)
			{
				ChangeState<EnemyWallJumpMove>(1005);
			}
			else
			{
				ChangeState<EnemyAttack>(1005);
			}
		}

		
		protected override void Start()
		{
            // Regular enemies with no variation chosen and no random standard variation get the
            // first valid variation before base.Start runs.
            if (!(this is BossBaseEntity) &&
                !(this is SubBossBaseEntity) &&
                Variations.GetVariationSelected() == CharacterVariationTypes.None &&
                (Variations.IsRandomStandardVariation() == false))
            {
                Variations.SetToFirstValidVariation();
            }


            base.Start();

            // Subscribing to the manager's spawn controller lets a begging or dying enemy restart
            // the spawn counter; OnDestroy removes the same handler.
            EnemySpawnController _enemySpawnController = CombatEnitityMainManager.GetInstance().mEnemySpawnController;
            if (_enemySpawnController != null)
            {
                onBeggingOrDeath += _enemySpawnController.RestartSpawnCounter;
            }

            
			if (!_StartAsPassiveIdle)
			{
				ChangeState<EnemyIdle>();

			}
			else
			{
				if (!SetToActiveOnStart)
				{
					// Clip names join ClassName, the state suffix and an optional index: class
					// "Foo" with index 2 plays "FooPassiveIdle_Loop2", and index 0 plays
					// "FooPassiveIdle_Loop".
					string newAnim = ClassName + "PassiveIdle_Loop";
					if (GetPassiveAnimationIndex() > 0)
					{
						newAnim += GetPassiveAnimationIndex();
					}

					ChangeState<EnemyPassiveIdle_Loop>();
					// Play is called after ChangeState, so the clip chosen here is the last one
					// requested this frame; RefreshAnimator follows it.
					Animator.Play(newAnim);
					RefreshAnimator();

				}
				else
				{
					string newAnim = ClassName + "PassiveIdle_Transition";
					if (GetPassiveAnimationIndex() > 0)
					{
						newAnim += GetPassiveAnimationIndex();
					}

					ChangeState<EnemyPassiveIdle_Transition>();
					Animator.Play(newAnim);
					RefreshAnimator();
				}
			}

            // Stats are applied after the idle state is chosen, and the random animator delay
            // comes last.
            SetActStat();

            DelayAnimationStart();
        }

		protected override void OnDestroy()
		{
			base.OnDestroy();

            var combatManager = CombatEnitityMainManager.GetInstance(false);
            if (combatManager != null && combatManager.mEnemySpawnController != null)
            {
                // Only enemy-team entities fire the begging-or-death event on destruction, so
                // recruits on other teams do not restart the spawn counter.
                if (this.Team.TeamType == TeamType.Enemy)
                {
                    Fire_onBeggingOrDeath();
                }
				
                onBeggingOrDeath -= combatManager.mEnemySpawnController.RestartSpawnCounter;
            }
		}

		protected override void Update()
		{
			base.Update();

			// NPCs skip pickup timing, block cooldown, animator parameters, anti-infinite and the
			// fail-safes.
			if (!(this is NPCEntity))
			{
				if (PickupObject != null)
				{
					TimeSinceLastPickup += Time.deltaTime;
				}

				// Counts down continuously; the block roll in ValidateHit_CheckForBlockAndDodge is
				// only allowed once it reaches zero or below.
				m_Blocking_LastHitCountdown -= Time.deltaTime;

				AnimatorParameters();

				antiInfinite.Update();

				Update_FailSafe_Bounce();
				Update_FailSafe_GroundHit();
			}
		}
		
		protected override void FixedUpdate()
		 {
			
			base.FixedUpdate();
			// Enemies always run ground and air control plus Move. NPCs run them only while
			// airborne.
			if (!(this is NPCEntity) || IsGrounded == false)
			{
				_groundControl.Update();
				_airControl.Update();
				
				Move();
			}
		}


		/// <summary>
		/// A negative _DelayMax turns the feature off. Otherwise the animator is frozen for a
		/// random time, e.g. with _DelayMax 0.5 anywhere from 0 to 0.5 seconds, so groups do not
		/// animate in lockstep.
		/// </summary>
		private void DelayAnimationStart()
		{
			if (_DelayMax < 0f)
			{
				return;
			}
			
			float fDelayInSecond = UnityEngine.Random.Range(0f, _DelayMax);
			this.Animator.speed = 0f;
			
			StartCoroutine(CoWaitThenStartAnimator(fDelayInSecond));
		}

		[BoxGroup ("Delay Start Animation")]
		[SerializeField]
		private float _DelayMax = -1f;
		
		/// <summary>
		/// Resumes the animator at speed 1 after the wait, whatever speed it had before the freeze.
		/// </summary>
		private IEnumerator CoWaitThenStartAnimator(float fWaitTime)
		{
			yield return new WaitForSeconds(fWaitTime);
			this.Animator.speed = 1f;
		}
		
		#region For_Input
		/// <summary>
		/// Zero horizontal input keeps the current facing instead of resetting it.
		/// </summary>
		public void SetFacingFromInput()
		{
			if (CombatInput.HorizontalDir != 0)
			{
				Facing.SetFacingFromSign(CombatInput.HorizontalDir);
			}
		}
		#endregion

		#region Animator
		/// <summary>
		/// Sets the parameters only if the animator defines them, and passes absolute speeds, so
		/// the sign of the motion is lost.
		/// </summary>
		private void AnimatorParameters()
		{
			if (Animator.HasAnimParameter("VelocityX"))
			{
				Animator.SetFloat("VelocityX", Mathf.Abs(EntityPhysics.Velocity.x));
			}

			if (Animator.HasAnimParameter("VelocityY"))
			{
				Animator.SetFloat("VelocityY", Mathf.Abs(EntityPhysics.Velocity.y));
			}
		}
		#endregion
		
		#region Implementation
		/// <summary>
		/// Forces locked-velocity air control and removes facing control, so the enemy keeps its
		/// momentum and direction through the air attack.
		/// </summary>
		public void AirAttack()
		{
			EnableAirControl(true, true);
			AirControlDisallowFacing();
		}

		/// <summary>
		/// Needs directional input. With the Z navigation lock on, only horizontal input counts, so
		/// pure depth input does not start a walk.
		/// </summary>
		public virtual bool CanWalk()
		{
			return
			(
				CombatInput.HasDirectionalInput &&
				(
					(ZNavLock.Enabled == false) ||
					(CombatInput.HorizontalDir != 0)
				)
			);
		}

		/// <summary>
		/// False while already in a run state, so the run input only triggers the transition into
		/// running.
		/// </summary>
		public bool CanRun()
		{
			return CombatInput.Run && !(Fsm.IsCurrentState<EnemyRun>() || Fsm.IsCurrentState<EnemyObjectCarryRun>());
		}

		public void EnableGroundControl()
		{
			_groundControl.Enabled = true;
		}

		public void DisableGroundControl()
		{
			_groundControl.Enabled = false;
		}

		/// <summary>
		/// If air control is already on and force is false, the current locked or unlocked mode is
		/// kept and the lockedVelocity argument is ignored.
		/// </summary>
		public void EnableAirControl(bool lockedVelocity = false, bool force = false)
		{
			if (_airControl.Enabled && !force)
			{
				lockedVelocity = _airControl.LockedVelocity;
			}

			if (lockedVelocity)
			{
				_airControl.EnableLockedVelocity();
			}
			else
			{
				_airControl.EnableUnlockedVelocity();
			}
		}

		public void DisableAirControl()
		{
			_airControl.Enabled = false;
		}

		public void AirControlDisallowFacing()
		{
			_airControl.AllowFacingControl = false;
		}

		public void ResetAirControlLockedVelocity()
		{
			_airControl.SetLockedVelocity(Vector3.zero);
		}

		/// <summary>
		/// Sets the vertical velocity directly to JumpImpulse and marks the entity airborne, so
		/// pick the impulse with SetJumpImpulse first.
		/// </summary>
		public void Jump()
		{
			EntityPhysics.SetVelocityY(JumpImpulse);
			IsGrounded = false;
		}
		
		/// <summary>
		/// Only the first three enum values are valid indexes; JumpImpulse_MaxValue equals the
		/// array length and would be out of range.
		/// </summary>
		public void SetJumpImpulse(enum_JumpImpulse inJumpImpluseType)
		{
			JumpImpulse = JumpImpulseValues[(int)inJumpImpluseType];
		}

		/// <summary>
		/// Compares floats for exact equality with the table entry, so it also reports true if
		/// another jump type has the same value.
		/// </summary>
		public bool IsSuperJump()
		{
			return JumpImpulse == JumpImpulseValues[(int)enum_JumpImpulse.SuperJump];
		}

		public int SuperJumpDirection { get; set; }

		/// <summary>
		/// Values double as indexes into JumpImpulseValues; JumpImpulse_MaxValue counts the real
		/// entries.
		/// </summary>
		public enum enum_JumpImpulse
		{
			Navigation,
			Attack,
			SuperJump,

			JumpImpulse_MaxValue,
		}

		/// <summary>
		/// The direction is stored before the AI state changes so AI_SuperJump can read it. The
		/// non-standard change runs even when AI changes are locked.
		/// </summary>
		public void PerformSuperJump(int nDirection = -2)
		{
			SuperJumpDirection = nDirection;
			AI_ChangeState_NonStandard<AI_SuperJump>();
		}
		
		/// <summary>
		/// Normal enemies take the computed damage unchanged. Recruit assists take zero damage and
		/// every reaction becomes a knockdown. The anti-infinite check always uses the original
		/// damageInfo.
		/// </summary>
		public override void DamageEvent(DamageInfo damageInfo)
		{
			DamageInfo clonedDamageInfo = damageInfo.Clone();
			int nDamage = DamageEvent_GetDamage(damageInfo);

			if (IsRecruitAssistEntity())
			{
				nDamage = 0;
				#region AkaSchoolBoy Bugfix
				// A push whose upward impulse is 1 or less is replaced with (5, 10), no drag and
				// gravity scale 5. This guarantees a visible launch, and the same rule is repeated
				// for each reaction type below.
				if (clonedDamageInfo.GroundedReaction.PushImpulse.y <= 1f)
				{
					clonedDamageInfo.GroundedReaction.PushImpulse = new Vector2(5f, 10f);
					clonedDamageInfo.GroundedReaction.HorizontalDrag = 0f;
					clonedDamageInfo.GroundedReaction.GravityScale = 5f;	
				}
				clonedDamageInfo.GroundedReaction.ReactionType = ReactionType.Knockdown;

				if (clonedDamageInfo.InAirReaction.PushImpulse.y <= 1f)
				{
					clonedDamageInfo.InAirReaction.PushImpulse = new Vector2(5f, 10f);
					clonedDamageInfo.InAirReaction.HorizontalDrag = 0f;
					clonedDamageInfo.InAirReaction.GravityScale = 5f;
				}
				clonedDamageInfo.InAirReaction.ReactionType = ReactionType.Knockdown;

				if (clonedDamageInfo.InPuppetReaction.PushImpulse.y <= 1f)
				{
					clonedDamageInfo.InPuppetReaction.PushImpulse = new Vector2(5f, 10f);
					clonedDamageInfo.InPuppetReaction.HorizontalDrag = 0f;
					clonedDamageInfo.InPuppetReaction.GravityScale = 5f;	
				}
				clonedDamageInfo.InPuppetReaction.ReactionType = ReactionType.Knockdown;

				if (clonedDamageInfo.StandReaction.PushImpulse.y <= 1f)
				{
					clonedDamageInfo.StandReaction.PushImpulse = new Vector2(5f, 10f);
					clonedDamageInfo.StandReaction.HorizontalDrag = 0f;
					clonedDamageInfo.StandReaction.GravityScale = 5f;	
				}
				clonedDamageInfo.StandReaction.ReactionType = ReactionType.Knockdown;

				#endregion
			}
			
			DamageEvent(clonedDamageInfo, nDamage);
			CheckAntiInfinite(damageInfo);
		}

		/// <summary>
		/// Moves flagged _VictimDoNotRetaliation reset the anti-infinite tracker. Other moves
		/// record the move name, and non-entity attackers or a missing move are ignored.
		/// </summary>
		public void CheckAntiInfinite(DamageInfo damageInfo)
		{
			if (damageInfo.Attacker is CombatEntity)
			{
				var tempCombatEntity = damageInfo.Attacker as CombatEntity;
				if (tempCombatEntity != null)
				{
					if (tempCombatEntity.CurrentMove != null)
					{
						if (tempCombatEntity.CurrentMove._VictimDoNotRetaliation == false)
						{
							antiInfinite.OnHit(tempCombatEntity.CurrentMove.MoveName);
						}
						else
						{
							antiInfinite.Reset();
						}
					}
				}
			}
		}
		
		/// <summary>
		/// The first blocked hit starts the timed block hold. Hits landing while the hold is
		/// running count toward retaliation instead.
		/// </summary>
		public override void BlockEvent(DamageInfo damageInfo)
		{
			base.BlockEvent(damageInfo);

			if (m_CoBlockWaitRelease == null)
			{
				m_CoBlockWaitRelease = StartCoroutine(BlockWaitRelease());
			}
			else
			{
				BlockingRetaliateCheck();
			}

			ChangeState<EnemyBlockedHit>();
		}

        #region Block

		public bool bCanUseForceAttack = true;

        /// <summary>
        /// A queued attack type that DoForceAttackOnIdle fires once and then clears; None means
        /// nothing is queued.
        /// </summary>
        private AI_MoveToAttackRange.AttackType _forceAttackOnIdle = AI_MoveToAttackRange.AttackType.None;

		/// <summary>
		/// Set from the AI setting when the enemy is hit, and ticked down in Update. While
		/// positive, the enemy does not roll to block.
		/// </summary>
		protected float m_Blocking_LastHitCountdown = 0;

        private Coroutine m_CoBlockWaitRelease = null;
        protected float m_Blocking_Length = 1f;
		/// <summary>
		/// Loaded from the AI setting by BlockWaitRelease and decremented by each further blocked
		/// hit in the hold window.
		/// </summary>
		private int m_blocking_HowManyHitsBeforeRetaliation = 0;
		#endregion

		#region For_PlayerRecruit
		/// <summary>
		/// Copied from the recruiting player's PlayerID in SetAsRecruitAssistAttack; -1 until then.
		/// </summary>
		public int _recruit_PlayerID = -1;
		public PlayerRecruit mPlayerRecruit;
		/// <summary>
		/// Recruit assists are identified only by having a PlayerRecruit assigned, which switches
		/// damage, death and reaction handling.
		/// </summary>
		public bool IsRecruitAssistEntity()
		{
			return (mPlayerRecruit != null);
		}
		#endregion

		[HideInInspector]
		public bool IsRecruitJumpInFinish = false;
		[HideInInspector]
		public bool IsRecruitBeenHit = false;
		public bool bDoingChasingAttack;

		#region AI_MoveToAttack
		public bool bToggle_DoChasingAttack = true;
		#endregion

		/// <summary>
		/// Invoked through Fire_onBeggingOrDeath; Start and OnDestroy add and remove the spawn
		/// controller's restart handler.
		/// </summary>
		public Action onBeggingOrDeath;

		[BoxGroup("ActStat")]
		[SerializeField]
		private bool _DisableActStat_Stamina = false;

		/// <summary>
		/// When zero or more it overrides the ActTracker value, so SetActStat uses stats for the
		/// act after this one.
		/// </summary>
		public int _LastActCompleted = -1;

		#region Refactor
		/// <summary>
		/// After the base step the locked air velocity is taken from this frame's velocity, except
		/// while climbing. A jump started next then keeps the current motion.
		/// </summary>
		protected override void CustomFixedMove()
		{
		   base.CustomFixedMove();

		   if (Climb.IsClimbing == false)
		   {
			   _airControl.SetLockedVelocity(FrameVelocity);
		   }

			// The speed cap is raised to fit the boost, e.g. a boost with x of -8 against
			// MaxSpeedX 5 lifts the cap to 8. The cap is not lowered again here.
			if (EntityPhysics.MaxSpeedX < Mathf.Abs(addingVelocityPerFrame.x))
			{
				EntityPhysics.MaxSpeedX = Mathf.Abs(addingVelocityPerFrame.x);
			}
			
			if (addingVelocityPerFrame != Vector3.zero)
			{
				FrameVelocity += addingVelocityPerFrame;
				if (_DoNotApplyDragWhenAddingVelocityPerFrame)
				{
					EntityPhysics.ApplyDrag = false;
				}
			}
			// Cleared every fixed step, so the boost applies for exactly one physics frame unless
			// it is set again.
			addingVelocityPerFrame = Vector3.zero;
		}
		#endregion

		#region BoundsTracker
		/// <summary>
		/// Enters the fall state at low priority 10 when ground detection reports that the enemy
		/// just left the ground.
		/// </summary>
		public void CheckFall()
		{
			if (GroundCheck.LeftGround)
			{
				ChangeState<EnemyFall>(10);
			}
		}
		#endregion

		#region Damage

		/// <summary>
		/// A stun that forbids hits vetoes before the base rules are checked.
		/// </summary>
		public override bool CanGetHit()
		{
			if (!Stun.CanBeHit())
			{
				return false;
			}
			return base.CanGetHit();
		}

		/// <summary>
		/// A normal enemy may lengthen its attack countdown to at least the stun-from-hit value and
		/// turns aggressive, then enters the hit state at priority 9999. A recruit assist loses one
		/// assist health and is knocked down.
		/// </summary>
		public override void ReactGetHit()
		{
			bugfix_ChargeAttackGotHit = true;
			
			if (!IsRecruitAssistEntity())
			{
	            if (_AISetting != null)
	            {
		            // Only raises the countdown: with a current 0.5 and a setting of 1.2 it
		            // becomes 1.2, but a current 2.0 stays.
		            if (Countdown_AttackTime < _AISetting.AttackTime_StunFromHit)
		            {
			            Countdown_AttackTime = _AISetting.AttackTime_StunFromHit;
		            }
		            IsAggressive = true;
		            m_Blocking_LastHitCountdown = _AISetting.Blocking_LastHitDoNotBlockUntil;
	            }
	            ChangeState<EnemyGetHit>(9999);
			}
			else
			{
				// Recruit assists are moved to the passive collider setup so they stop interacting
				// while knocked away.
				SetColliderToTrigger(true);

				IsRecruitJumpInFinish = false;
				IsRecruitBeenHit = true;
				mPlayerRecruit.CapHealthToMax();
				mPlayerRecruit.mAssistHealth--;
				// When assist health reaches zero, e.g. from 1 to 0, stamina is pushed far below
				// zero so the recruit counts as defeated.
				if (mPlayerRecruit.mAssistHealth <= 0)
				{
					Stamina = -999;
				}
				ChangeState<EnemyKnockdown>(9999);
			}
		}

		/// <summary>
		/// The enemy drops its aggression and asks the manager to hand aggression to another
		/// attacker of the same target.
		/// </summary>
		public override void ReactKnockdown()
		{
			bugfix_ChargeAttackGotHit = true;
			IsAggressive = false;
			CombatEnitityMainManager.GetInstance().EnemyKnockDown_SetTheOtherWhoIsAttackingToAgressive(this);
			
			if (IsRecruitAssistEntity())
			{
				SetColliderToTrigger(true);

				IsRecruitJumpInFinish = false;
				IsRecruitBeenHit = true;
				mPlayerRecruit.CapHealthToMax();
				mPlayerRecruit.mAssistHealth--;
				if (mPlayerRecruit.mAssistHealth <= 0)
				{
					Stamina = -999;
				}
			}
			ChangeState<EnemyKnockdown>(9999);
		}
		
		/// <summary>
		/// Same recruit handling as knockdown, then the blown-back state at priority 9999.
		/// </summary>
		public override void ReactBlownback()
		{
			IsAggressive = false;
			CombatEnitityMainManager.GetInstance().EnemyKnockDown_SetTheOtherWhoIsAttackingToAgressive(this);
			
			if (IsRecruitAssistEntity())
			{
				SetColliderToTrigger(true);

				IsRecruitJumpInFinish = false;
				IsRecruitBeenHit = true;
				mPlayerRecruit.CapHealthToMax();
				mPlayerRecruit.mAssistHealth--;
				if (mPlayerRecruit.mAssistHealth <= 0)
				{
					Stamina = -999;
				}
			}
			ChangeState<EnemyBlownback>(9999);
		}

		/// <summary>
		/// Ground and held hits also clear aggression. The held hit uses priority 15 so
		/// higher-priority states can override it.
		/// </summary>
		public override void ReactGroundhit()
		{
			IsAggressive = false;
			ChangeState<EnemyGroundhit>(9999);
		}

		public override void ReactHeldhit()
		{
			IsAggressive = false;
			ChangeState<EnemyHeldhit>(15);
		}
		#endregion

		#region Grapple

		/// <summary>
		/// Grapple states use rising priorities: master idle 10, slave idle 20, slave throw 30.
		/// </summary>
		protected override void SuccessfulGrab(CombatEntity victim)
		{
			base.SuccessfulGrab(victim);
			ChangeState<EnemyMasterIdle>(10);
		}

		protected override void Grabbed()
		{
			base.Grabbed();
			ChangeState<EnemySlaveIdle>(20);
		}

		public override void Thrown()
		{
			base.Thrown();
			ChangeState<EnemySlaveThrow>(30);
		}

		public override void ThrowBreak()
		{
			base.ThrowBreak();
		}
		#endregion

        #region Tutorials
        /// <summary>
        /// Spawns the grab tutorial only for recruitable, living enemies and only while the
        /// tutorial event reports no call yet.
        /// </summary>
        public void ShowRecruitTutorial()
        {
	        if (_CanBeRecruted)
	        {
		        if (EventManager.instance.GetEventCalled(_recruitGrabTutorialEvent) == null && IsDead == false)
		        {
			        if (_recruitGrabTutorial != null)
			        {
				        print("SPAWNED " + _recruitGrabTutorial.name);
				        Instantiate(_recruitGrabTutorial);
			        }
			        else
			        {
				        Debug.LogError("missing _recruitGrabTutorial");
			        }
		        }
	        }
        }
        #endregion

		#region AI_Functions

		/// <summary>
		/// With _AlwaysFaceTarget off, input decides the facing. With it on, the enemy turns toward
		/// its target and keeps its facing when both share the same x.
		/// </summary>
		public void SetFacingFromTarget()
		{
			if (!_AlwaysFaceTarget)
			{
				if (CombatInput.HorizontalDir != 0)
				{
					Facing.SetFacingFromSign(CombatInput.HorizontalDir);
				}
			}
			else
			{
				if (_target != null)
				{
					// A positive x difference means this enemy stands right of its target, so it
					// faces left.
					Vector3 deltaPosition = (this.transform.position - _target.transform.position);
					if (deltaPosition.x > 0)
					{
						Facing.FaceLeft();
					}
					else if (deltaPosition.x < 0)
					{
						Facing.FaceRight();
					}
				}
			}
		}

		private StringBuilder _OptimizeStringBuilder = new StringBuilder();
		/// <summary>
		/// Reuses one StringBuilder to append stamina, body and AI state, animator speed, pause
		/// status and per-layer clips, then passes the text to the base method. Nothing happens
		/// without a debug text component.
		/// </summary>
		public override void SetDebugText(string szText)
		{
			if (mDebug_TMP != null)
			{
				if (_OptimizeStringBuilder == null)
				{
					_OptimizeStringBuilder = new StringBuilder();
				}
				_OptimizeStringBuilder.Length = 0;
				_OptimizeStringBuilder.AppendLine(szText);
				_OptimizeStringBuilder.AppendFormat("\nhp: {0} / {1} : \n", Stamina, StartingStamina);
				if (Fsm != null)
				{
					_OptimizeStringBuilder.AppendFormat("S: {0} N: {1}", Fsm.GetCurrentState(), Fsm.GetNextState());
				}

				if (FsmAIBrain != null)
				{
					_OptimizeStringBuilder.AppendFormat("AI: {0}", FsmAIBrain.GetCurrentState());
				}

				if (Animator != null)
				{
					_OptimizeStringBuilder.AppendFormat("\nAS: {0}", Animator.speed);
				}

				if (PauseOnHit != null)
				{
					_OptimizeStringBuilder.AppendFormat(" PauseHit: {0}", PauseOnHit.IsPaused);
				}

				_OptimizeStringBuilder.Append(GetString_OnGetHit());
				base.SetDebugText(_OptimizeStringBuilder.ToString());
			}
		}

		/// <summary>
		/// Clears per-move hit tracking and the buffered move, and takes a new hit id so the next
		/// swing counts as a new hit.
		/// </summary>
		public void _ANIMATION_ResetHitThisMove()
		{
			HasHitTarget = false;
			HitTrack.HitThisMove = false;
			HitTrack.HitVictim = null;
			BufferedMove.ClearBufferedMove();
			HitId = UniqueHitId.GetId();
			NavigationBreakout.Reset();
		}

		public void ChangeState_GoToTarget()
		{
			AI_ChangeState<AI_MoveToRange>();
		}

		/// <summary>
		/// The queued target becomes current, and this enemy's index in the target's attacker list
		/// picks its approach. 0 takes the front, 1 the opposite side of attacker 0, 2 and 3 wait
		/// outside range, and later ones idle.
		/// </summary>
		public void ChangeState_GoToTargetBaseOnIndexOfAttackBy(bool bCallEndOfAttack = false)
		{
			mTarget = mTargetNext;

			if (_target == null)
			{
				return;
			}

			// An enemy not yet listed as an attacker of the target is added first, so it gets the
			// next free index.
			int nIndexOfTargetBy = _target.GetIndexOfTargetBy(this);
			if (nIndexOfTargetBy < 0)
			{
				_target.AddTargetBy(this);
				nIndexOfTargetBy = _target.GetIndexOfTargetBy(this);
			}

			if (_AlwaysEngageTargetDirectly)
			{
				nIndexOfTargetBy = 0;
			}
			
			switch (nIndexOfTargetBy)
			{
				// Becomes the far-side attacker when the second attacker is already engaged,
				// taking the side opposite to that attacker.
				case 0:
					{
						{
							bool bInFrontOfTarget = true;
							// The attackers at index 1 and 0 are treated as EnemyEnitity to read
							// their side.
							if (_target.GetSizeOfTargetBy() >= 2)
							{
								if (((EnemyEnitity)_target.GetTargetByIndex(1)).IsEngageWithTarget)
								{
									IsLeftOfTarget = (((EnemyEnitity)_target.GetTargetByIndex(1)).IsLeftOfTarget == false);
									bInFrontOfTarget = false;
								}
							}

							IsEngageWithTarget = true;

							if (_AlwaysEngageTargetDirectly)
							{
								bInFrontOfTarget = true;
							}

							if (bInFrontOfTarget)
							{
								AI_ChangeState<AI_MoveToRange>();
							}
							else
							{
								AI_ChangeState<AI_MoveToRange_OtherSide>();
							}
							break;
						}
					}
				// Takes the side opposite to attacker 0, so the two engaged attackers flank the
				// target.
				case 1:
					{
						IsLeftOfTarget = (((EnemyEnitity)_target.GetTargetByIndex(0)).IsLeftOfTarget == false);
						IsEngageWithTarget = true;
						AI_ChangeState<AI_MoveToRange_OtherSide>();
						break;
					}
				// Attackers beyond the first two stop engaging and lose aggression so only two
				// press the target at once.
				case 2:
					{
						IsEngageWithTarget = false;
						IsAggressive = false;
						AI_ChangeState<AI_MoveToOutsideRange_Otherside>();
						break;
					}

				case 3:
					{
						IsEngageWithTarget = false;
						IsAggressive = false;
						AI_ChangeState<AI_MoveToOutsideRange>();
						break;
					}

				default:
					{
						IsEngageWithTarget = false;
						IsAggressive = false;
						AI_ChangeState<AI_Idle>();
						break;
					}
			}
		}

		#region CombatCollider_EventSystem
		/// <summary>
		/// Marks a hit when an attack collider meets anything whose parent has a Team of a
		/// different type. Colliders without a Team are ignored.
		/// </summary>
		public void AttackColliderOnCollision_Callback(CollisionResponse collisionResponse, Collider collider)
		{
			Team tempTeam = collider.GetComponentInParent<Team>();
			if (tempTeam == null)
			{
				return;
			}

			if (tempTeam.TeamType != mTeam.TeamType)
			{
				HasHitTarget = true;
			}
		}
		#endregion

		/// <summary>
		/// When the entity starts lying, the AI switches to its knockdown state and aggression is
		/// passed to another attacker. Getting up does nothing here.
		/// </summary>
		private void IsLyingChange_callback(bool isLying)
		{
			SetDebugText(13);
			if (isLying)
			{
				IsAggressive = false;
				AI_ChangeState<AI_KnockDown>();

				SetDebugText(14);

				CombatEnitityMainManager.GetInstance().EnemyKnockDown_SetTheOtherWhoIsAttackingToAgressive(this);

				SetDebugText(15);
			}
		}

		/// <summary>
		/// Disabling saves each collider's enabled flag and turns all off; enabling restores the
		/// saved flags. The collider list is collected once, so colliders added later are not
		/// covered.
		/// </summary>
		public void SetColliders(bool bEnable)
		{
			if (bEnable == false)
			{
				if (allCollider == null)
				{
					allCollider = GetComponentsInChildren<Collider>();
					savedColliderState = new bool[allCollider.Length];
					savedlayer = new int[allCollider.Length];
				}
				for (int i = 0; i < savedColliderState.Length; i++)
				{
					savedColliderState[i] = allCollider[i].enabled;
					allCollider[i].enabled = false;
				}
			}
			else
			{
				if (savedColliderState == null)
				{
					return;
				}

				for (int i = 0; i < savedColliderState.Length; i++)
				{
					allCollider[i].enabled = savedColliderState[i];
				}
			}
		}
		
		/// <summary>
		/// Shared snapshot arrays for SetColliders and SetColliderToTrigger; both write
		/// savedColliderState, so their save and restore calls should not interleave.
		/// </summary>
		private Collider[] allCollider = null;
		private bool[] savedColliderState = null;
		private int[] savedlayer = null;
		/// <summary>
		/// The true call saves each collider's trigger flag and layer before moving it to the
		/// "Passive" layer. The false call restores both from that snapshot. Pair each true call
		/// with a false call before the next true, or the snapshot holds changed values.
		/// </summary>
		public void SetColliderToTrigger(bool bToTrigger)
		{
			if (allCollider == null)
			{
				allCollider = GetComponentsInChildren<Collider>();
				savedColliderState = new bool[allCollider.Length];
				savedlayer = new int[allCollider.Length];
			}
			
			if (bToTrigger)
			{
				if (allCollider == null)
				{
					allCollider = GetComponentsInChildren<Collider>();
					savedColliderState = new bool[allCollider.Length];
					savedlayer = new int[allCollider.Length];
				}
				for (int i = 0; i < savedColliderState.Length; i++)
				{
					savedColliderState[i] = allCollider[i].isTrigger;
					allCollider[i].isTrigger = false;
					savedlayer[i] = allCollider[i].gameObject.layer;
					allCollider[i].gameObject.layer = LayerMask.NameToLayer("Passive");
				}
			}
			else
			{
				if (savedColliderState == null)
				{
					return;
				}

				for (int i = 0; i < savedColliderState.Length; i++)
				{
					allCollider[i].isTrigger = savedColliderState[i];
					allCollider[i].gameObject.layer = savedlayer[i];
				}
			}
		}

		/// <summary>
		/// Passive mode turns off gravity and moves the root to the "Passive" layer; enabling
		/// restores gravity and the "EntityCollision" layer.
		/// </summary>
		public void SetColliderByTag(bool bEnable = true)
		{
			if (bEnable == false)
			{
				EntityPhysics.ApplyGravity = false;
				this.gameObject.layer = LayerMask.NameToLayer("Passive");
			}
			else
			{
				EntityPhysics.ApplyGravity = true;
				this.gameObject.layer = LayerMask.NameToLayer("EntityCollision");
			}
		}

		private void SetCollider_Defense(bool bEnable)
		{
			if (_Collider_Defense != null)
			{
				_Collider_Defense.enabled = bEnable;
			}
		}

		/// <summary>
		/// Only becomes aggressive when the manager counts no aggressive attacker on the target,
		/// keeping one aggressor at a time.
		/// </summary>
		public void SetIsAggressive()
		{
			int howManyAggresive = CombatEnitityMainManager.GetInstance().HowManyIsAgressiveWithThisCombatEntity(_target);
			if (howManyAggresive == 0)
			{
				IsAggressive = true;
			}
		}
		
		#region For_NPC
		/// <summary>
		/// A non-recruit already out of stamina dies quietly, with hit, VFX and death voice cleared
		/// and the pit flag set to suppress the death dialogue. The object is then removed.
		/// </summary>
		public override void FallIntoPit(float fDelayBeforeRespawning = 0, int nDamage = 0)
		{
			if (IsRecruitAssistEntity() == false)
			{
				if (Stamina <= 0)
				{
					GetHitOnDeath = "";
					DeathVfx = null;
					VOSfx_Death = null;
					_fallenInPit = true;

					DeathEvent(null);
				}
			}

			DeleteThisPlayer(false);
		}
		#endregion
		#endregion
		#endregion

		#region For Recruit
		/// <summary>
		/// A null damageInfo, as from a pit fall, skips the killer record, the defeat reaction and
		/// the achievement checks.
		/// </summary>
		public override void DeathEvent(DamageInfo damageInfo)
		{
			base.DeathEvent(damageInfo);

			_CanNotGetHit = true;
			if (damageInfo != null)
			{
				_PlayerKiller = damageInfo.Attacker as Player;
			}
			SetCollider_Defense(false);
			
			if (damageInfo != null)
			{
				VictimReaction.DoReaction_Defeated(damageInfo);
			}

			// Recruit assists are not reported as enemy deaths to the screen lock.
			if (ScreenLock.Instance != null && IsRecruitAssistEntity() == false)
			{
				ScreenLock.Instance.ReportEnemyDeath(this);
			}
			
			if (!(this is BossBaseEntity) && !(this is SubBossBaseEntity))
			{
				var variationType = Variations.GetVariationSelected();
				var variant = RecruitAndAssistManager.Instance.GetVariant(ClassType, variationType);
				if (variant != null)
				{
					if (_fallenInPit == false)
					{
						// The dialog gets a random integer from 0 to 49 with the Dies message.
						UI_DialogSystem.instance.AddDialogMessage(variant.VariationName, DialogTypes.Dies, UnityEngine.Random.Range(0, 50));
					}
				}
				else
				{
					if (ClassName.StartsWith("Z") == false)
					{
						Debug.LogError($"Variant \"{variationType}\" for \"{ClassType}\" not found. Check RecruitAndAssistManager.");
					}
				}
			}

			// Achievements depend on what the killing player is carrying: a fish weapon or another
			// enemy's body used as a weapon.
			if (damageInfo != null)
			{
				Player playerKiller = damageInfo.Attacker as Player;
				if (playerKiller != null)
				{
					if (playerKiller.PickupObject != null)
					{
						// The carried pickup is treated as a Weapon here to read its data.
						var heavyWeapon = ((Weapon) playerKiller.PickupObject);
						
						if (heavyWeapon.GetWeaponData().enumWeapon == enumWeapon.Fish)
						{
							AchievementTracker.Instance.SetAchievementPercentComplete(AchievementTracker.AchievementList.Carpediem, 1f);
						}

						if (heavyWeapon is Weapon_EnemyBody)
						{
							AchievementTracker.Instance.SetAchievementPercentComplete(AchievementTracker.AchievementList.FriendlyBeatdown, 1f);
						}
					}
				}
			}
			
			// Counted for every death that reaches this point, recruits included.
			PersistentData.Instance.BaddiesBeaten++;
		}

		/// <summary>
		/// Deactivates at once so the enemy vanishes this frame, and destroys the object 0.2
		/// seconds later.
		/// </summary>
		public void DeleteThisPlayer(bool bDropCoins = true)
		{
			gameObject.SetActive(false);
			Destroy(gameObject, 0.2f);
		}

		/// <summary>
		/// Coins come first and the drop table second; each applies its own exclusions.
		/// </summary>
		public void SpawnItems()
		{
			SpawnCoin();
			RunDropTable();
		}

		public void ShowExpEarn()
		{
			DisplayTextAbove($"EXP: {EXPToGive}", true);
		}

        /// <summary>
        /// Greedy change-making: it drops the largest coin stack that fits the remaining value
        /// until less than 0.25 is left. Any remainder under 0.25 is not dropped.
        /// </summary>
        private void SpawnCoin()
        {
            #region Check
            if (ClassName.Contains("ZombieSchoolBoy"))
            {
                return;
            }

            if (this is BossBaseEntity)
            {
                return;
            }
            #endregion
            
            var coinsToDrop = _ValueOfCoinsDropped;
            // Values ascend, which MaxIndexOfCoinType needs because it scans from the top.
            float[] coinStackValues = new float[] { 0.25f, 0.50f, 1f, 3f, 5f };

            // When a player landed the last attack, that player's coin-purse equip effect may
            // adjust the total before splitting.
            DamageInfo damageInfo = VictimReaction.GetAttackDamageInfo();
            if (damageInfo != null)
            {
                Player playerKiller = damageInfo.Attacker as Player;
                if (playerKiller != null)
                {
                    PlayerEquipEffectManager.Instance.CoinPurseEffect(
                    PlayerManager.Instance.Players[playerKiller.PlayerID].ClassNameToPlayerCharacter,
                    ref coinsToDrop);
                }
            }

            // For 3.75: stack 3 leaves 0.75, stack 0.5 leaves 0.25, stack 0.25 leaves 0, then the
            // index becomes -1, giving three coins.
            int maxIndex = MaxIndexOfCoinType(coinStackValues, coinsToDrop);
            MoneyObjectPool.Instance.PlaySpawnSound(transform.position);
            while (maxIndex >= 0)
            {
                var coinObj = MoneyObjectPool.Instance.GetMoneyObject();
                coinObj.transform.SetPositionAndRotation(transform.position, Quaternion.identity);
                var coinEntity = coinObj.GetComponent<InteractEntity_DropV2>();

                int randomIndex = UnityEngine.Random.Range(0, maxIndex+1); randomIndex = maxIndex;
                float spawnValue = coinStackValues[randomIndex];
                coinEntity.InitMonies(spawnValue);

                // All values are exact quarters in binary floating point, so the subtractions
                // reach 0 exactly without drift.
                coinsToDrop -= spawnValue;
                maxIndex = MaxIndexOfCoinType(coinStackValues, coinsToDrop);
            }
        }

		/// <summary>
		/// Needs a drop table and a player killer, and skips bosses, no-XP enemies and zombie
		/// schoolboys.
		/// </summary>
		private void RunDropTable()
		{
			if (this is BossBaseEntity)
			{
				return;
			}

			if (_DeathDropTable == null || _PlayerKiller == null)
			{
				return;
			}

			if (_NoExpLowCash)
			{
				return;
			}
			
			if (ClassName.Contains("ZombieSchoolBoy"))
			{
				return;
			}

			if (_DeathDropTable.IsDropProvided(_PlayerKiller))
			{
				var dropObj = _DeathDropTable.GetDrop(_PlayerKiller);
				if (dropObj != null)
				{
					// On Hard, a drop that contains a health pickup is discarded, so health does
					// not come from drop tables there.
					if (GlobalSettings.instance.GameDifficulty == GameDifficulties.Hard &&
					    (dropObj.GetComponentInChildren<InteractEntity_DropHealth>() != null))
					{
						return;
					}

					var droppedObj = Instantiate(dropObj);
					droppedObj.transform.position = transform.position;
				}
			}
		}

		

		/// <summary>
		/// Returns the highest index whose value fits, or -1 when even the smallest is too large,
		/// e.g. 0.2 gives -1 and 0.6 gives index 1.
		/// </summary>
		private int MaxIndexOfCoinType(float[] allValues, float fCoinsToDrop)
		{
			for (int i = allValues.Length-1; i >= 0; i--)
			{
				var value = allValues[i];
				if (value <= fCoinsToDrop)
				{
					return i;
				}
			}
			return -1;
		}
		#endregion

		#region Door SpawnIn

		/// <summary>
		/// Tints all sprites black at once, then fades them to the door-spawn color.
		/// </summary>
		public void BlackToGrayScaleToColor()
		{
			SetColor(Color.black);
			StartCoroutine(StartFading());
		}

		/// <summary>
		/// Relies on mSprites from ForceAwake; calling before setup would find a null array.
		/// </summary>
		public void SetColor(Color mColor)
		{
			for (int i = 0; i < mSprites.Length; i++)
			{
				mSprites[i].color = mColor;
			}
		}

		/// <summary>
		/// t rises by mFadeSpeedDoorSpawn per second, so speed 1 fades over about one second and
		/// speed 2 over about half a second.
		/// </summary>
		private IEnumerator StartFading()
		{
			float fCurrentTime = 0f;
			yield return 0;
			while (fCurrentTime < 1f)
			{
				fCurrentTime += mFadeSpeedDoorSpawn * Time.deltaTime;
				Color newColor = Color.Lerp(Color.black, mColorAfterDoorSpawn, fCurrentTime);
				SetColor(newColor);

				yield return 0;
			}

			// After one more frame the exact final color is applied, so overshoot in the last step
			// cannot leave a different tint.
			yield return 0;
			SetColor(mColorAfterDoorSpawn);
		}
		#endregion

		#region Attack
		#region BLOCKING_LOGIC
		public override bool ValidateHit(Collider attackCollider, Collider defenseCollider, IAttacking attacker, IDamageable damagerable)
		{
			bool bRes = base.ValidateHit(attackCollider, defenseCollider, attacker, damagerable);
			return bRes;
		}

		/// <summary>
		/// Sets IsBlocking or IsDodging for an incoming hit. Anti-infinite forces a block;
		/// otherwise idle or walking enemies with block cooldown over roll against the AI setting,
		/// but only when facing a grounded attacker.
		/// </summary>
		public void ValidateHit_CheckForBlockAndDodge(Collider attackCollider, Collider defenseCollider, IAttacking attacker, IDamageable damagerable)
		{
			bool debug_IsBlocking = antiInfinite._doBlocking;
			CombatEntity mCombatEntityAttacker = attackCollider.GetComponentInParent<CombatEntity>();
			CombatEntity mCombatEntityDefender = defenseCollider.GetComponentInParent<CombatEntity>();

			// A forced block turns the defender to face opposite the attacker's facing, except in
			// knockdown, bounce or blowback or while lying.
			if (debug_IsBlocking)
			{
				if (mCombatEntityAttacker != null)
				{
					if (!this.Fsm.IsCurrentState<EnemyKnockdown>())
					{
						if (!this.Fsm.IsCurrentState<EnemyKnockdownBounce>())
						{
							if (!this.Fsm.IsCurrentState<EnemyBlownback>())
							{
								if (IsLying == false)
								{
									mCombatEntityDefender.Facing.SetFacingFromSign(-1 * mCombatEntityAttacker.Facing.FacingSign);
									IsBlocking = true;
									Debug.Log("AIB: IsBlocking set");
								}
							}
						}
					}
				}
			}
			else
			{
				// Enemies told not to block, or carrying a pickup, give up here unless a block is
				// already active.
				if (IsBlocking == false)
				{
					if (_DoNotAttemptToBlock || IsCarryingPickupObject())
					{
						IsBlocking = false;
						return;
					}
				}

				if (this.Fsm.IsCurrentState<EnemyIdle>() ||
					this.Fsm.IsCurrentState<EnemyWalk>())
				{
					if (m_Blocking_LastHitCountdown <= 0)
					{
						if (attackCollider != null &&
							defenseCollider != null)
						{
							if (mCombatEntityAttacker != null &&
								mCombatEntityDefender != null)
							{
								if (mCombatEntityDefender.IsGrounded == false)
								{
									// ehh... If its not grounded let him hit you then
									// Makes the game more interesting
									// Do Not Block
									return;
								}

								// Facing right (sign 1) with the attacker at greater x, or facing
								// left with it at smaller x, means the attacker is in front.
								Vector3 deltaPosition = mCombatEntityAttacker.transform.position - mCombatEntityDefender.transform.position;
								bool bShouldBlockOrDodge = false;
								if (Facing.FacingSign == 1)
								{
									if (deltaPosition.x > 0)
									{
										bShouldBlockOrDodge = true;
									}
								}
								else if (Facing.FacingSign == -1)
								{
									if (deltaPosition.x < 0)
									{
										bShouldBlockOrDodge = true;
									}
								}
								else
								{
									Debug.LogError("How did you have a facing that is not 1 nor -1?");
								}

								if (bShouldBlockOrDodge)
								{
									if (_AISetting != null)
									{
										#region Only blocking
										// Block-only setting: a roll in 0..100 at or below
										// Blocking_Percentage blocks. A running attack from a
										// player gets a second chance against the running
										// percentage using the same roll.
										if (_AISetting.Blocking_Percentage > 0 &&
											_AISetting.DodgeAttack_Percentage <= 0)
										{
											float f_Rnd = UnityEngine.Random.Range(0f, 100f);
											if (f_Rnd <= _AISetting.Blocking_Percentage)
											{
												IsBlocking = true;

											}

											// The player's current move is read here to check for
											// a run attack.
											if (attacker is Player)
											{
												Player tempPlayer = attacker as Player;
												if ((tempPlayer.CurrentMove._IsRunAttack == true))
												{
													if (f_Rnd <= _AISetting.Blocking_Percentage_RunningAttack)
													{
														IsBlocking = true;
													}
												}
											}
										}
										#endregion
										#region Only dodging
										else if (_AISetting.Blocking_Percentage <= 0 &&
											_AISetting.DodgeAttack_Percentage > 0)
										{
											float f_Rnd = UnityEngine.Random.Range(0f, 100f);
											if (f_Rnd <= _AISetting.DodgeAttack_Percentage)
											{
												IsDodging = true;
											}
										}
										#endregion
										#region Both Blocking and Dodging
										else if (_AISetting.Blocking_Percentage > 0 &&
											_AISetting.DodgeAttack_Percentage > 0)
										{
											// With both set, one roll splits the range: block 30
											// and dodge 20 block on 0..30, dodge on over 30 up to
											// 50, and do nothing above that.
											float f_Rnd = UnityEngine.Random.Range(0f, 100f);
											if (f_Rnd <= _AISetting.Blocking_Percentage)
											{
												IsBlocking = true;
											}
											else if (f_Rnd <= (_AISetting.Blocking_Percentage + _AISetting.DodgeAttack_Percentage))
											{
												IsDodging = true;
											}
										}
										#endregion
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Holds block input for the AI setting's duration and loads the retaliation count.
		/// Clearing the handle at the end lets the next blocked hit start a new hold.
		/// </summary>
		private IEnumerator BlockWaitRelease()
		{
			var myInput = (EnemyInput) this.CombatInput;
			m_Blocking_Length = _AISetting.Blocking_HowLongToBlock;
			m_blocking_HowManyHitsBeforeRetaliation = _AISetting.Blocking_HowManyBlockHitsBeforeRetaliation;
			
			
			myInput.DoBlock(true);
			yield return new WaitForSeconds(m_Blocking_Length);
			myInput.DoBlock(false);
			
			m_CoBlockWaitRelease = null;
		}

		/// <summary>
		/// Retaliation fires on the hit that brings the counter to exactly zero. With a count of 3,
		/// the first blocked hit starts the hold, and the second, third and fourth reduce it to 2,
		/// 1 and 0, so the fourth triggers it.
		/// </summary>
		private void BlockingRetaliateCheck()
		{
			m_blocking_HowManyHitsBeforeRetaliation--;
			if (m_blocking_HowManyHitsBeforeRetaliation == 0)
			{
				EnemyInput myInput = (EnemyInput) this.CombatInput;
				// Block input is switched off and the hold coroutine stopped before retaliating,
				// so the block release does not fire later.
				myInput.ToggleInput(EnemyInput.typeOfInput.Block, false);
				
				StopCoroutine(m_CoBlockWaitRelease);
				m_CoBlockWaitRelease = null;

				BlockingRetaliate();
			}
		}

		/// <summary>
		/// Empty hook; subclasses supply the counterattack.
		/// </summary>
		protected virtual void BlockingRetaliate()
		{

		}
		#endregion

		#region OTHER_LOGIC
		/// <summary>
		/// Line-of-sight test on the Default, WorldStatic and WorldPlatform layers between the two
		/// pivots. A null target logs an error and counts as clear.
		/// </summary>
		public bool IsNothingInTheWayToTarget()
		{
			if (_target == null)
			{
				Debug.LogError("Target is Null");
				return true;
			}

			RaycastHit rayHit;

			int nTotalLayerMask = 0;
			int layer1 = 1 << LayerMask.NameToLayer ("Default");
			int layer2 = 1 << LayerMask.NameToLayer ("WorldStatic");
			int layer3 = 1 << LayerMask.NameToLayer ("WorldPlatform");
			nTotalLayerMask = layer1 | layer2 | layer3;
			if (Physics.Linecast
				( 
					this.transform.position,
					_target.transform.position,
					out rayHit,
					nTotalLayerMask
				) == true)

			{
				Debug.Log("Something inbetween");
				return false;
			}
			
			return true;
		}
		#endregion
		#endregion

		#region Grapple
		/// <summary>
		/// Empty override: this entity does nothing when AttemptGrab is called on it.
		/// </summary>
		public override void AttemptGrab(CombatEntity victim)
		{
		}
		#endregion

		/// <summary>
		/// Empty hooks for subclasses to extend.
		/// </summary>
		public virtual void FinishGetup()
        {

        }

		#region Death FX
		public virtual void OnPlayerDeathCallback()
		{

		}
		#endregion

		#region Lie
		/// <summary>
		/// DEFAULT: This is how this enemy decides when to enter into Lie State
		/// For example
		/// Is on Getup, and player is far away, Decide to enter "Lie" state
		/// So basically "Lie" this could be call "Passive State"... Or wait state...
		/// This is not a state where it is lying down... It is the state where it is waiting for player Proximity...
		/// </summary>
		public virtual void ChangeToLieState()
		{
            // A defeated enemy with blinking enabled blinks out; every other case, alive ones
            // included, goes to the waiting lie state.
            if (Stamina <= 0 && _PlayBlinkingDefeat)
            {
				ChangeState<EnemyLie_DeadBlinkOut>();
			}
			else
			{
				ChangeState<EnemyLie>();
			}
		}

		public virtual bool IsCurrentlyLieState()
		{
			return Fsm.IsCurrentState<EnemyLie>();
		}
		#endregion

		#region AntiAir_Setting
		/// <summary>
		/// Anti-air: with the toggle on, a collider of another team near an idle or walking enemy
		/// triggers a roll. A roll under AntiAirPercentage, e.g. under 25 for 25, forces the
		/// anti-air command.
		/// </summary>
		public void OnAntiAir_Collision(CollisionResponse inCollisionResponse, Collider inCollider)
		{
			#region BlockChecks
			if (_UseAntiAir == false)
			{
				return;
			}
			#endregion
			
			var otherEntity = inCollider.GetComponent<CombatEntity>();
			
			var otherTeam = inCollider.GetComponent<Team>();
			// Team is read from the collider's own GameObject, not from a parent.
			if (otherTeam != null && otherTeam.TeamType != this.Team.TeamType)
			{
				if (this.Fsm.IsCurrentState<EnemyIdle>() ||
				    this.Fsm.IsCurrentState<EnemyWalk>())
				{
					if (_AISetting.AntiAirPercentage > 0f)
					{
						float f_Rnd = UnityEngine.Random.Range(0f, 100f);
						if (f_Rnd < _AISetting.AntiAirPercentage)
						{
							ForceAttack(_AISetting.AnitiAirCommand);
						}
					}
				}
            }
        }

		/// <summary>
		/// For now its just attacks
		/// </summary>
		/// <param name="AttackToUse"></param>
		public void ForceAttack(AI_MoveToAttackRange.AttackType AttackToUse)
		{
			// The forced attack writes the attack detail into the AI brain and enters the matching
			// attack state at priority 100, bypassing the AI enable flags. bCanUseForceAttack
			// vetoes everything.
			if (bCanUseForceAttack == false)
			{
				return;
			}

			#region Aboborotron Fix
			// An Abobo standing within 0.5 on x and z of its closest debris location does not
			// start a forced attack.
			if (this is AboboEntity)
			{
				AboboEntity tempAbobo = this as AboboEntity;
				var ret = tempAbobo.m_DebrisController.GetClosestLocation(this.transform.position);
				if (ret != null && tempAbobo.transform != null)
				{
					var y = tempAbobo.transform;
					Vector3 deltaPosition = ret.position - y.position;
					if (
							Mathf.Abs(deltaPosition.x) <= 0.5f &&
							Mathf.Abs(deltaPosition.z) <= 0.5f
						)
					{
						return;
					}
				}
			}
			#endregion

			switch (AttackToUse)
			{
				case AI_MoveToAttackRange.AttackType.Quick:
					{
						FsmAIBrain.mAttackDetail_ToUse = _AISetting.AIAttackDetails_QuickCombo;
						AI_ChangeState_NonStandard<AI_DoAttack_QuickCombo>(100);
						break;
					}
				case AI_MoveToAttackRange.AttackType.Heavy:
					{
						FsmAIBrain.mAttackDetail_ToUse = _AISetting.AIAttackDetails_Heavy;
						AI_ChangeState_NonStandard<AI_DoAttack_Heavy>(100);
						break;
					}
				case AI_MoveToAttackRange.AttackType.ForwardHeavy:
					{
						FsmAIBrain.mAttackDetail_ToUse = _AISetting.AIAttackDetails_ForwardHeavy;
						AI_ChangeState_NonStandard<AI_DoAttack_ForwardHeavy>(100);
						break;
					}
				case AI_MoveToAttackRange.AttackType.Special:
					{
						FsmAIBrain.mAttackDetail_ToUse = _AISetting.AIAttackDetails_Special;
						AI_ChangeState_NonStandard<AI_DoAttack_Special>(100);
						break;
					}
				// ForwardSpecial and RunAttack_Special reuse the plain Special attack details.
				case AI_MoveToAttackRange.AttackType.ForwardSpecial:
					{
						FsmAIBrain.mAttackDetail_ToUse = _AISetting.AIAttackDetails_Special;
						AI_ChangeState_NonStandard<AI_DoAttack_ForwardSpecial>(100);
						break;
					}
				case AI_MoveToAttackRange.AttackType.JumpQuick:
					{
						FsmAIBrain.mAttackDetail_ToUse = _AISetting.AIAttackDetails_JumpQuick;
						AI_ChangeState_NonStandard<AI_DoAttack_JumpQuick>(100);
						break;
					}
				case AI_MoveToAttackRange.AttackType.JumpHeavy:
					{
						FsmAIBrain.mAttackDetail_ToUse = _AISetting.AIAttackDetails_JumpHeavy;
						AI_ChangeState_NonStandard<AI_DoAttack_JumpHeavy>(100);		
						break;						
					}
				case AI_MoveToAttackRange.AttackType.RunAttack_Quick:
					{
						FsmAIBrain.mAttackDetail_ToUse = _AISetting.AIAttackDetails_RunQuickAttack;
						AI_ChangeState_NonStandard<AI_DoAttack_Running_Quick>(100);
						break;
					}
				case AI_MoveToAttackRange.AttackType.RunAttack_Heavy:
					{
						FsmAIBrain.mAttackDetail_ToUse = _AISetting.AIAttackDetails_RunHeavyAttack;
						AI_ChangeState_NonStandard<AI_DoAttack_Running_Heavy>(100);
						break;
					}
				case AI_MoveToAttackRange.AttackType.RunAttack_Special:
					{
						FsmAIBrain.mAttackDetail_ToUse = _AISetting.AIAttackDetails_Special;
						AI_ChangeState_NonStandard<AI_DoAttack_Running_Special>(100);
						break;
					}
				// Unhandled types, None included, only log an error naming the anti-air command,
				// not the attack that was requested.
				default:
					{
						Debug.LogErrorFormat("Cannot do attack for this: {0}", _AISetting.AnitiAirCommand);
						break;
					}
			}
		}

		/// <summary>
		/// Fires the queued attack once and then clears the queue.
		/// </summary>
		public void DoForceAttackOnIdle()
		{
			if (_forceAttackOnIdle != AI_MoveToAttackRange.AttackType.None)
			{
				ForceAttack(_forceAttackOnIdle);
				_forceAttackOnIdle = AI_MoveToAttackRange.AttackType.None;
			}
		}

		/// <summary>
		/// Calling with the default None clears any queued attack.
		/// </summary>
		public void ForceAttackOnIdle(AI_MoveToAttackRange.AttackType AttackToUse = AI_MoveToAttackRange.AttackType.None)
		{
			_forceAttackOnIdle = AttackToUse;
		}

		public bool IsForceAttackOnIdle()
		{
			return !(_forceAttackOnIdle == AI_MoveToAttackRange.AttackType.None);
		}

		#endregion

		#region Additional_Functionalities_For_Retaliate
		public bool isAttackerIsPlayerAndNotAttacking()
		{
			IAttacking attacker = VictimReaction.GetAttackDamageInfo().Attacker;
			if (attacker == null)
			{
				return false;
			}

			return false;
		}

		public void Retaliate(bool bInvinciable)
		{
		}
		#endregion

		#region Additional_Functionalities_AIState

		public virtual void AttackFinish()
		{

		}

        public virtual bool IsCurrentStateReadyToAttack()
		{
			return FsmAIBrain.IsCurrentState<AI_ReadyToAttack>() ? true : false;
		}

		/// <summary>
		/// The target may only be switched while the AI is idle, approaching or waiting outside
		/// range, never mid-attack.
		/// </summary>
		public virtual bool CheckForReadyToChangeTarget()
		{
			if (
				FsmAIBrain.IsCurrentState<AI_Idle>() ||
				FsmAIBrain.IsCurrentState<AI_MoveToRange>() ||
				FsmAIBrain.IsCurrentState<AI_MoveToRange_OtherSide>() ||
				FsmAIBrain.IsCurrentState<AI_WaitOutsideRange>() ||
				FsmAIBrain.IsCurrentState<AI_MoveToOutsideRange_Otherside>() ||
				FsmAIBrain.IsCurrentState<AI_MoveToOutsideRange>()
			)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Enables or disables the brain component itself.
		/// </summary>
		public void AIBrain_SetEnable(bool bEnable)
		{
			FsmAIBrain.enabled = bEnable;
		}

		/// <summary>
		/// A softer version of CurrentState() where the AI only changes its AI only and not its FSM (Hopefully that works)
		/// </summary>
		public virtual bool AI_IsCurrentState<T>(int priority = -1)
			where T : IState, new()
		{
			return FsmAIBrain.IsCurrentState<T>();
		}

		public bool AI_IsAboutToOrIsAttackingSomeone()
		{
			return FsmAIBrain.IsAboutToOrIsAttackingSomeone();
		}

		public AISetting.AttackDetails AI_GetAttackDetailToUse()
		{
			return FsmAIBrain.mAttackDetail_ToUse;
		}

		public void AI_SetAttackDetailToUse(AISetting.AttackDetails inAttackDetail)
		{
			FsmAIBrain.mAttackDetail_ToUse = inAttackDetail;
		}
		#endregion

		#region Pickup

		/// <summary>
		/// Resets the pickup timer that Update advances while carrying, then enters the pickup
		/// state.
		/// </summary>
		public override void OnPickupObject(PickupObject pickupObject)
		{
			base.OnPickupObject(pickupObject);
			TimeSinceLastPickup = 0;
			ChangeState<EnemyPickupObject>(10);
		}

		public override void SceneTransitionPickup(PickupObject pickupObject)
		{
			base.SceneTransitionPickup(pickupObject);
			ChangeState<EnemyObjectCarryIdle>(10);
		}

		public override void ThrowPickup()
		{
			ThrowPickup(false);
		}

		public override void ThrowPickup(bool fromBlockPushedByPlayer)
		{
			// A quest item thrown away has its heavy-drop interact events cleared from the
			// called-event list, and its requirement is removed from the quest manager before the
			// base throw.
			if(PickupObject.IsQuestItem)
            {
				var qItemHeavyDrop = PickupObject.GetComponent<InteractEntity_HeavyDrop>();
				EventManager.instance.RemoveCalledEvents(qItemHeavyDrop.OnInteractEvents);
				Singleton<QuestManager>.instance.RemoveQuestItemRequirement(qItemHeavyDrop.Item as Data_QuestItemRequirement);
            }
			base.ThrowPickup(fromBlockPushedByPlayer);
		}

		/// <summary>
		/// An enemy swings a carried object only on quick input, in addition to the base
		/// conditions.
		/// </summary>
		public override bool CanSwingPickup()
		{
			return base.CanSwingPickup() && CombatInput.Quick;
		}

		public override bool QuickHeavySpecialPerformThrow()
		{
			return base.QuickHeavySpecialPerformThrow() && (CombatInput.Quick || CombatInput.Heavy || CombatInput.Special);
		}
		#endregion

	


        #region Recruit
		/// <summary>
		/// Disables normal AI state changes, links the recruit and its owner's player id and turns
		/// off hit pause. This is what IsRecruitAssistEntity checks.
		/// </summary>
		public virtual void SetAsRecruitAssistAttack(PlayerRecruit inPlayerRecruit)
		{
			SetAIChangeState(false);
			
			mPlayerRecruit = inPlayerRecruit;
			IsRecruitJumpInFinish = false;
			_recruit_PlayerID = inPlayerRecruit._Player.PlayerID;
			CanPauseOnHit = false;
		}
		#endregion
		

		#region AI_MoveToAttack
		/// <summary>
		/// The early checks reject: toggle off, no setting or attack type, not idle or walking, no
		/// target or a lying or dead one, AI changes locked, a height mismatch, a wall in between,
		/// or climbing. Passing ones arm the chase attack.
		/// </summary>
		public virtual bool DoChasingAttack()
		{
			#region Blocking
			if (this.bToggle_DoChasingAttack == false)
			{
				return false;
			}
			
			if (_AISetting == null)
			{
				return false;
			}

			if (_AISetting.ChasingAttack_WhatToUse == AI_MoveToAttackRange.AttackType.None)
			{
				return false;
			}

			if (!(Fsm.IsCurrentState<EnemyIdle>() || Fsm.IsCurrentState<EnemyWalk>()))
			{
				return false;
			}

			if (_target == null)
			{
				return false;
			}

			if (_target.IsLying == true || _target.IsDead == true)
			{
				return false;
			}

			if (GetEnableAIChangeState() == false)
			{
				return false;
			}

			// Targets 0.25 or more higher or lower are not chased, so ledges and platforms block
			// the chase.
			if (Mathf.Abs(_target.transform.position.y - this.transform.position.y) >= 0.25f) //Player's feett are rounding with the peasants
			{
				return false;
			}

			RaycastHit rayHit;
			// The line is raised 0.1 at both ends and tests only the Default layer, unlike
			// IsNothingInTheWayToTarget.
			Vector3 myPosition = this.transform.position; myPosition.y += 0.1f;
			Vector3 otherPosition = _target.transform.position; otherPosition.y += 0.1f;
			var myLayerMask = 1 << LayerMask.NameToLayer("Default");
			bool bSomethingInTheWay = Physics.Linecast( myPosition, otherPosition, out rayHit, myLayerMask );
			if (bSomethingInTheWay)
			{
				return false;
			}

			if (Climb.IsClimbing)
			{
				return false;
			}
			#endregion

			// Only Quick and the three run attack types are valid chase attacks; others return
			// false.
			bDoingChasingAttack = true;
			switch (_AISetting.ChasingAttack_WhatToUse)
			{
				case AI_MoveToAttackRange.AttackType.Quick:
				{
					FsmAIBrain.mAttackDetail_ToUse = _AISetting.AIAttackDetails_QuickCombo;
					break;
				}

				case AI_MoveToAttackRange.AttackType.RunAttack_Quick:
				{
					FsmAIBrain.mAttackDetail_ToUse = _AISetting.AIAttackDetails_RunQuickAttack;
					break;
				}

				case AI_MoveToAttackRange.AttackType.RunAttack_Heavy:
				{
					FsmAIBrain.mAttackDetail_ToUse = _AISetting.AIAttackDetails_RunHeavyAttack;
					break;
				}

				case AI_MoveToAttackRange.AttackType.RunAttack_Special:
				{
					FsmAIBrain.mAttackDetail_ToUse = _AISetting.AIAttackDetails_RunSpecialAttack;
					break;
				}		
				
				default:
				{
					return false;
				}
			}

			// A weight of zero or less only produces a warning; the attack still goes ahead.
			if (FsmAIBrain.mAttackDetail_ToUse.Weight <= 0)
			{
				Debug.LogWarningFormat("EnemyEnity current attack weight is below or at zero. Is this intentional?\n{0} : {1}",
										ClassName,
										_AISetting.ChasingAttack_WhatToUse);
			}

			// ForceAttack then assigns its own detail for the type, which for RunAttack_Special is
			// the plain Special detail.
			ForceAttack(_AISetting.ChasingAttack_WhatToUse);

			return true;
		}
		#endregion
		
		/// <summary>
		/// Landing a hit restarts the manager's chase countdown at one second.
		/// </summary>
		public override void HitSomething(IDamageable victim, DamageInfo damageInfo)
		{
			base.HitSomething(victim, damageInfo);
			CombatEnitityMainManager.GetInstance().ResetChaseCountdown(1f);
		}

        /// <summary>
        /// Against a non-boss, a player whose block pushes back sends the enemy into the
        /// pushed-back state and skips the base handling and the chase reset.
        /// </summary>
        public override void HitBlockingVictim(IDamageable victim, DamageInfo damageInfo)
        {
            if (!(this is BossBaseEntity) && !(this is SubBossBaseEntity))
            {
                var player = victim as Player;
                if (player != null)
                {
                    if (player.BlockHit_PushBack())
                    {
                        Fsm.ChangeState<EnemyBlockPushedByPlayer>(100);
                        return;
                    }
                }
            }

			base.HitBlockingVictim(victim, damageInfo);
            CombatEnitityMainManager.GetInstance().ResetChaseCountdown(1f);
        }

		public void Fire_onBeggingOrDeath()
		{
			if (onBeggingOrDeath != null)
			{
				onBeggingOrDeath();
			}
		}

		[BoxGroup("Projectile")]
		[SerializeField]
		private AboboProjectileController _ProjectileController;
		[BoxGroup("Projectile")]
		[SerializeField]
		private AboboProjectileController[] _ProjectileControllerArray;

		#region ForNPCChar
		/// <summary>
		/// Base answer false; subclasses override.
		/// </summary>
		public virtual bool ChangeStateAfterLanded()
		{
			return false;
		}
		#endregion

        /// <summary>
        /// Finds the first child projectile controller if none is assigned. Class names containing
        /// "Cop" get grenades with bounce count 1; all others get 2.
        /// </summary>
        public void _ANIMATION_FireProjectile()
        {
            if (_ProjectileController == null)
            {
	            _ProjectileController = GetComponentInChildren<AboboProjectileController>();
				if (_ProjectileController == null)
				{
					Debug.LogError("Missing _ProjectileController");
					return;
				}
            }
            
            GameObject grenadeObject = _ProjectileController.FireProjectile(Facing.FacingSign, mTeam.TeamType);
			if (ClassName.Contains("Cop"))
			{
				FireSpecialGrenade(grenadeObject, 1);
			}
			else
			{
				FireSpecialGrenade(grenadeObject, 2);
			}
			
        }

        /// <summary>
        /// Assumes the array has at least one controller.
        /// </summary>
        public void _ANIMATION_FireProjectile_0()
        {
			GameObject grenadeObject = _ProjectileControllerArray[0].FireProjectile(Facing.FacingSign, mTeam.TeamType);
			FireSpecialGrenade(grenadeObject, 1);
		}

        /// <summary>
        /// Fires the main controller and then every array entry; only the main shot gets a bounce
        /// override.
        /// </summary>
        public void _ANIMATION_FireProjectile_ALL()
        {
            _ANIMATION_FireProjectile();

            for (int i = 0; i < _ProjectileControllerArray.Length; i++)
            {
	            GameObject grenadeObject = _ProjectileControllerArray[i].FireProjectile(Facing.FacingSign, mTeam.TeamType);
            }
        }

		/// <summary>
		/// Only sets the count for non-negative values and only when the object has a
		/// GrenadeProjectile.
		/// </summary>
		private void FireSpecialGrenade(GameObject inGameObject, int nBounce = 2)
		{
			int nNewBounce = nBounce;
			if (nNewBounce >= 0)
			{
				GrenadeProjectile tempGrenade = inGameObject.GetComponent<GrenadeProjectile>();
				if (tempGrenade != null)
				{
					tempGrenade.m_BounceCountBeforeDestroy = nNewBounce;
		}
            }
		}

		#region Abobos

		/// <summary>
		/// Only knockdown and blowback can wall-bounce. In knockdown the vertical velocity must be
		/// at least -0.5, so a fast fall does not bounce.
		/// </summary>
		protected override bool CanWallBounce()
		{
			bool bRes = base.CanWallBounce();
			if (bRes)
			{
				if (Fsm.IsCurrentState<EnemyKnockdown>())
				{
					if (EntityPhysics.Velocity.y >= -0.5f)
					{
						return true;
					}
				}
				else if (Fsm.IsCurrentState<EnemyBlownback>())
				{
					if (Mathf.Abs(EntityPhysics.Velocity.y) >= -0.5f)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The wall-hit state is entered before the screen lock is told, when there is one.
		/// </summary>
		protected override void ChangeStateForWallbounce()
		{
			ChangeState<EnemyWallHitIntro>();

			if (ScreenLock.Instance != null)
			{
				ScreenLock.Instance.ReportCharacterWallHit(this);
			}
		}
		#endregion

		#region ActStat
		/// <summary>
		/// Loads stamina, XP and attack damage from the room spawn data for the next act, then
		/// applies difficulty and special cases. NPCs and missing data leave the prefab values as
		/// they were.
		/// </summary>
		public void SetActStat()
		{
			if (this is NPCEntity)
			{
				return;
			}

			var roomSpawn = EnemyDataRoomSpawns_Manager.Instance.GetMainEnemyDataRoomSpawn();
			if (roomSpawn == null)
			{
				Debug.LogError("Cannot find currRoomSpawn");
				return;
			} 

			var currAct = roomSpawn.GetSingleEnemyDataByName(ClassName);
			if (currAct == null)
			{
				Debug.LogError("cannot find currActStats");
				return;
			}

			// With no override, ActTracker's last completed act is used, and the stats come from
			// the act after it.
			int lastActCompleted = _LastActCompleted;
			if (lastActCompleted < 0)
			{
				lastActCompleted = Singleton<ActTracker>.instance.LastActCompleted();
			}

			var theRealActStat = currAct.GetActStat(lastActCompleted + 1);
			if (theRealActStat == null)
			{
				Debug.LogError("cannot find TheRealActStat");
				return;
			}
			
			if (_DisableActStat_Stamina == false)
			{
				// On Hard the stamina is multiplied by the difficulty boost and rounded up, e.g.
				// 40 × 1.25 gives 50 and 41 × 1.25 = 51.25 gives 52.
				float floatConstant = theRealActStat.Stamina;
				if (GlobalSettings.instance.GameDifficulty == GameDifficulties.Hard)
				{
					floatConstant *= DifficultySettings.EnemyStaminaBoostPct;
				}
				
				StartingStamina = Mathf.CeilToInt(floatConstant);
				Stamina = Mathf.CeilToInt(floatConstant);
			}
			EXPToGive = theRealActStat.XP;

			// Six attack damage values are written in order, so _AttackDamageOverride must have at
			// least six entries.
			_AttackDamageOverride[0] = theRealActStat.Attack1Damage;
			_AttackDamageOverride[1] = theRealActStat.Attack2Damage;
			_AttackDamageOverride[2] = theRealActStat.Attack3Damage;
			_AttackDamageOverride[3] = theRealActStat.Attack4Damage;
			_AttackDamageOverride[4] = theRealActStat.Attack5Damage;
			_AttackDamageOverride[5] = theRealActStat.Attack6Damage;

            // Tough multiplies by 1.5 and truncates: stamina 45 becomes 67, and coins 3.75 become
            // 5.625.
            if(_DifficultyType == enumDifficultyType.Tough)
            {
                StartingStamina = (int)(StartingStamina * 1.5f);
                Stamina = (int)(Stamina * 1.5f);
                EXPToGive = (int)(EXPToGive * 1.5f);
                _ValueOfCoinsDropped = _ValueOfCoinsDropped * 1.5f;
                // Rounds the coin value down to a quarter: 5.625 minus 0.125 gives 5.5, so the
                // coin splitter can use it all.
                _ValueOfCoinsDropped -= _ValueOfCoinsDropped % 0.25f;

                Variations.SetVariation(CharacterVariationTypes.Tough);
            }
            else if (_DifficultyType == enumDifficultyType.Nightmare)
            {
                StartingStamina = (int)(StartingStamina * 2f);
                Stamina = (int)(Stamina * 2f);
                EXPToGive = (int)(EXPToGive * 2f);
                _ValueOfCoinsDropped = _ValueOfCoinsDropped * 2f;
                _ValueOfCoinsDropped -= _ValueOfCoinsDropped % 0.25f;

                Variations.SetVariation(CharacterVariationTypes.Nightmare);
            }
            
            // These overrides run last, so they win over the difficulty scaling.
            if (_NoExpLowCash == true)
            {
	            EXPToGive = 0;
	            _ValueOfCoinsDropped = 0.25f;
            }
            
            if (IsRecruitAssistEntity())
            {
	            _ValueOfCoinsDropped = 0f;
            }

			if (ClassName.Contains("ZombieSchoolBoy"))
            {
				EXPToGive = 0;
				_ValueOfCoinsDropped = 0f;
            }
		}
		#endregion
		#region Lie_FailSafe
		#region Debug_Text
		/// <summary>
		/// Clears the sixteen flags that getDebugTextString prints.
		/// </summary>
		public void ResetDebugText()
		{
			for (int i = 0; i < bDebugText.Length; i++)
			{
				bDebugText[i] = false;
			}
		}

		private bool[] bDebugText = new bool[16];
		public void SetDebugText(int index, bool bSet = true)
		{
		}

		private StringBuilder stringBuilder = new StringBuilder();
		/// <summary>
		/// Returns an empty string unless some flag is set; otherwise sixteen digits, 1 for each
		/// set flag and 0 for clear ones.
		/// </summary>
		public string getDebugTextString()
		{
			bool debugReturn = false;

			for (int i = 0; i < bDebugText.Length; i++)
			{
				if (bDebugText[i] == true)
				{
					debugReturn = true;
				}
			}

			if(!debugReturn)
				return "";
			stringBuilder.Length = 0;
			for(int i=0;i<bDebugText.Length;i++)
			{
				stringBuilder.Append(bDebugText[i]?1:0);
			}

			return stringBuilder.ToString();
		}
		#endregion
		#region DebugTesting
		[BoxGroup ("Debug")]
		public bool _Debug_DoNotGetUp = false;
		#endregion

		#region _StaminaAtIdle
		/// <summary>
		/// Stamina snapshot the retaliation logic takes at idle, through
		/// SetRetaliate_StaminaAtIdle.
		/// </summary>
		private int _StaminaAtIdle
		{
			get;
			set;
		}

		/// <summary>
		/// Damage taken since idle plus the incoming hit: idle 100, current 80 and a hit of 15 give
		/// 35.
		/// </summary>
		public virtual int GetRetaliate_Difference(int currentDamage)
		{
			return ((GetRetaliate_StaminaAtIdle() - GetRetaliate_CurrentStamina()) + currentDamage);
		}
		
		public virtual void SetRetaliate_StaminaAtIdle(int currentIdle)
		{
			_StaminaAtIdle = currentIdle;
		}

		public virtual int GetRetaliate_StaminaAtIdle()
		{
			return _StaminaAtIdle;
		}

		public virtual int GetRetaliate_CurrentStamina()
		{
			return Stamina;
		}
		#endregion
		#region ChracterVoice
		/// <summary>
		/// Recruit assists play their after-attack taunt; others play the recruit line. An empty
		/// name plays nothing.
		/// </summary>
		public void PlaySFXOnRecruit()
		{
			string recruitVO = string.Empty;
			if (IsRecruitAssistEntity())
			{
				recruitVO = VOSfx_Taunt_AkaAfterAttack;
			}
			else
			{
				recruitVO = VOSfx_Recruit;
			}

			if (!string.IsNullOrEmpty(recruitVO))
			{
				RCGAudio.instance.PlayOneShot(recruitVO, transform.position);
			}
		}
		#endregion

		#region GetUp
		/// <summary>
		/// Restarts a 2.5-second timer, stopping any earlier one so only the last request counts.
		/// </summary>
		public void GetUpIfLieDown(bool bBounce = false)
		{
			if (_Debug_DoNotGetUp == true)
			{
				return;
			}

			if (_GetupCorutineBugfix != null)
			{
				StopCoroutine(_GetupCorutineBugfix);
			}
			_GetupCorutineBugfix = StartCoroutine(CoWaitForGetup(bBounce));
		}

		private Coroutine _GetupCorutineBugfix = null;
		/// <summary>
		/// After the wait, a bounce request goes to the lie state only if still bouncing, and a
		/// normal request gets up only if still lying.
		/// </summary>
		private IEnumerator CoWaitForGetup(bool bBounce = false)
		{
			yield return new WaitForSeconds(2.5f);

			if (bBounce == true &&
				this.Fsm.IsCurrentState<EnemyKnockdownBounce>())
			{
				ChangeToLieState();
			}
			else if(bBounce == false &&
				this.Fsm.IsCurrentState<EnemyLie>())
			{
				this.Fsm.ChangeState<EnemyGetup>();
			}
		}
		#endregion		
		#endregion

        private bool _fallenInPit = false;

        #region Begging
        /// <summary>
        /// Clears the begging flag and checks 0.1 seconds later. A begging call in that window
        /// suppresses the groggy tutorial.
        /// </summary>
        public void EnterGroggy()
        {
            _begging = false;
            StartCoroutine(CoCheckBeggingGroggy());
        }

        private IEnumerator CoCheckBeggingGroggy()
        {
            yield return new WaitForSeconds(0.1f);
            // The tutorial is spawned only while GetEventCalled returns null for the groggy event
            // and the enemy has not begun begging.
            if (_begging == false && EventManager.instance.GetEventCalled(_recruitGroggyTutorialEvent) == null)
            {
	            if (_recruitGroggyTutorial == null)
	            {
		            Debug.LogError("Cannot play _recruitGroggyTutorial");
		            yield break;
	            }
	            print("SPAWNED " + _recruitGroggyTutorial.name);
	            Instantiate(_recruitGroggyTutorial);
            }
        }

        private bool _begging = false;
        /// <summary>
        /// Spawns the begging tutorial while its event has no recorded call. Setting _begging here
        /// cancels a pending groggy tutorial.
        /// </summary>
        public void EnterBegging()
        {
	        if (EventManager.instance.GetEventCalled(_recruitBeggingTutorialEvent) == null)
	        {
		        if (_recruitBeggingTutorial == null)
		        {
			        Debug.LogError("Cannot play _recruitGrabTutorial");
			        return;
		        }

		        print("SPAWNED " + _recruitBeggingTutorial.name);
		        Instantiate(_recruitBeggingTutorial);
		        _begging = true;
            }
        }

        private GameObject _GameObject_Begging = null;
		private GameObject _GameObject_Begging_Using = null;
		/// <summary>
		/// Loads the prefab once from Resources and keeps at most one instance, parented 2.75 above
		/// the enemy and sorted with it.
		/// </summary>
		public void ShowBeggingIcon()
		{
			if (_GameObject_Begging_Using != null)
			{
				return;
			}

			if (_GameObject_Begging == null)
			{
				_GameObject_Begging = Resources.Load<GameObject>("Prefab/BeggingIcon");
			}

			if (_GameObject_Begging != null)
			{
				_GameObject_Begging_Using = Instantiate(_GameObject_Begging);
				var transform = _GameObject_Begging_Using.GetComponent<Transform>();
				transform.SetParent(this.transform);
				transform.SetLocalX(0f); transform.SetLocalY(2.75f); transform.SetLocalZ(0f);
				var spriteComponent = _GameObject_Begging_Using.GetComponent<SpriteComponent>();
				spriteComponent.sortWithObj = this.gameObject;
				spriteComponent.sortWithPriority = 1;
			}
		}

		/// <summary>
		/// Clearing the reference lets ShowBeggingIcon create a new instance later.
		/// </summary>
		public void DestroyBeggingIcon()
		{
			if (_GameObject_Begging_Using != null)
			{
				Destroy(_GameObject_Begging_Using);
				_GameObject_Begging_Using = null;
			}
		}

		private GameObject _GameObject_CanRecruit = null;
		private GameObject _GameObject_CanRecruit_Using = null;
		/// <summary>
		/// Works like the begging icon: one cached prefab, one live instance at the same offset.
		/// </summary>
		public void ShowCanRecruitIcon()
		{
			if (_GameObject_CanRecruit_Using != null)
			{
				return;
			}

			if (_GameObject_CanRecruit == null)
			{
				_GameObject_CanRecruit = Resources.Load<GameObject>("Prefab/CanRecruitIcon");
			}

			if (_GameObject_CanRecruit != null)
			{
				_GameObject_CanRecruit_Using = Instantiate(_GameObject_CanRecruit);
				var transform = _GameObject_CanRecruit_Using.GetComponent<Transform>();
				transform.SetParent(this.transform);
				transform.SetLocalX(0f); transform.SetLocalY(2.75f); transform.SetLocalZ(0f);
				var spriteComponent = _GameObject_CanRecruit_Using.GetComponent<SpriteComponent>();
				spriteComponent.sortWithObj = this.gameObject;
				spriteComponent.sortWithPriority = 1;
			}
		}

		public void DestroyCanRecruitIcon()
		{
			if (_GameObject_CanRecruit_Using != null)
			{
				Destroy(_GameObject_CanRecruit_Using);
				_GameObject_CanRecruit_Using = null;
			}
		}
		#endregion

		public AntiInfinite antiInfinite;

		#region Retaliate
		/// <summary>
		/// Armed by RetaliateAfterHit and cleared by RetaliateDone.
		/// </summary>
		private bool _Retaliate = false;
		public bool bugfix_ChargeAttackGotHit = false;

		/// <summary>
		/// A pending retaliation is cancelled, not just postponed, when a stun is pending, forced
		/// or the enemy is groggy. The cancel also resets anti-infinite.
		/// </summary>
		public bool CanRetaliate()
		{
			if (_Retaliate == true)
			{
				bool res = true;

				if (Stun.StunPending == true)
				{
					res = false;
				}

				if (IsGroggy == true)
				{
					res = false;
				}

				if (Stun._ForceStun == true)
				{
					res = false;
				}

				if (res == false)
				{
					RetaliateDone();
				}

				return res;
			}
			return false;
		}

		/// <summary>
		/// Arms retaliation only when no stun is pending or forced and the enemy is not groggy.
		/// </summary>
		public void RetaliateAfterHit()
		{
            if (Stun.StunPending == true)
            {
                return;
            }

            if (Stun._ForceStun == true)
            {
                return;
            }

            if (IsGroggy == true)
            {
                return;
            }


            _Retaliate = true;
        }

		/// <summary>
		/// Also resets anti-infinite, so a finished or cancelled retaliation starts a new combo
		/// count.
		/// </summary>
		public void RetaliateDone()
		{
			_Retaliate = false;
			antiInfinite.Reset();
		}
		#endregion

		#region FailSafe
		/// <summary>
		/// Fail-safe timers: three seconds in knockdown bounce and one second in ground hit before
		/// forcing the next state.
		/// </summary>
		private bool bFailSafe_bounce = false;
		private float fBounceTime = 3.0f;
		private float fBounceCount = 0f;
		private bool bFailSafe_GroundHit = false;
        private float fGroundHitTime = 1.0f;
        private float fGroundHitCount = 0f;
        /// <summary>
        /// Starts timing when the bounce state begins and resets when it ends. After three seconds
        /// in the state ChangeToLieState runs, and again on later frames while the state holds.
        /// </summary>
        private void Update_FailSafe_Bounce()
        {
            if (!bFailSafe_bounce)
            {
				if(this.Fsm.IsCurrentState<EnemyKnockdownBounce>())
                {
					fBounceCount = 0f;
					bFailSafe_bounce = true;
				}
			}
            else
            {
				if (this.Fsm.IsCurrentState<EnemyKnockdownBounce>())
                {
					fBounceCount += Time.deltaTime;

					if(fBounceCount>=fBounceTime)
                    {
						ChangeToLieState();
					}
				}
                else
                {
					bFailSafe_bounce = false;
				}
			}
        }

		/// <summary>
		/// After one second in the ground-hit state the enemy gets up if the tracker allows and it
		/// cannot die. Otherwise it goes to the lie state. The debug no-getup flag blocks only the
		/// getup branch.
		/// </summary>
		private void Update_FailSafe_GroundHit()
		{
            if (!bFailSafe_GroundHit)
            {
                if (this.Fsm.IsCurrentState<EnemyGroundhit>())
                {
                    fGroundHitCount = 0f;
                    bFailSafe_GroundHit = true;
                }
            }
            else
            {
                if (this.Fsm.IsCurrentState<EnemyGroundhit>())
                {
                    fGroundHitCount += Time.deltaTime;

                    if (fGroundHitCount >= fGroundHitTime)
                    {
						if (GroundReactionTracker.IsReadyToGetup() &&
							CanDie() == false)
						{
							if (_Debug_DoNotGetUp == true)
							{
								return;
							}

							this.ChangeState<EnemyGetup>();
						}
						else
						{
							ChangeToLieState();
						}
                    }
                }
                else
                {
                    bFailSafe_GroundHit = false;
                }
            }
        }
		#endregion

		#region DebugText
		private StringBuilder stringBuilder2 = new StringBuilder();
		
		/// <summary>
		/// Appends the debug flag string and, for each animator layer, the names of the clips
		/// playing on it.
		/// </summary>
		private string GetString_OnGetHit()
		{
			stringBuilder2.Length = 0;

			stringBuilder2.Append("\n");
			stringBuilder2.Append(getDebugTextString());

			for (int i = 0; i < Animator.layerCount; i++)
			{
				stringBuilder2.Append("--layer:");
				stringBuilder2.Append(i);
				
				var animatorStateInfo = Animator.GetCurrentAnimatorClipInfo(i);
				for (int j = 0; j < animatorStateInfo.Length; j++)
				{
					var clipInfo = animatorStateInfo[j];
					stringBuilder2.Append(clipInfo.clip.name);
				}

				stringBuilder2.Append("\n");
			}

			return stringBuilder2.ToString();
		}

		#endregion
	}
}
