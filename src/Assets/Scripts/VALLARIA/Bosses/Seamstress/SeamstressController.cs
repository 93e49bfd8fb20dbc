/*
 * Runs a flying boss fight from coroutines. RunningAIV3 loops forever: it moves the boss to
 * another slot along the top of the arena, handles phase changes, and then either runs the current
 * phase's next normal attack or, after a set number of those, the reflector shield and needle
 * hunter sequence. Every move goes through FlyToTopCenter, which eases the position from a start
 * point to an end transform and then invokes a callback. The AI and attack coroutines wait by
 * polling boolean flags (fly, bullet pattern, needle stitch, reflector) that completion callbacks
 * clear, and by polling Coroutine handles that each attack sets to null when it ends. Hurt boxes
 * are switched through SetCanBeHurt, and a ground stun is a per-frame countdown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using DG.Tweening;
using System;
using RalleLio;
using quaveLia;


namespace VALLARIA
{
	public class SeamstressController : MonoBehaviour
	{
		/// <summary>
		/// When true, Start does not launch the AI coroutine.
		/// </summary>
		[BoxGroup("DEBUG!!! Leave off when done"), SerializeField] private bool _DEBUG_InputButtons = false;
		[BoxGroup("DEBUG!!! Leave off when done"), SerializeField] private bool _DEBUG_TurnOffAIRandomAttack = false;

		/// <summary>
		/// Latch set when a fall begins so the fall setup runs only once per fall;
		/// DoNeedleCycloneAttack clears it.
		/// </summary>
		private bool mbFlagOnGround = false;
		/// <summary>
		/// Seconds of ground stun left. CurrentlyInGroundStundMode counts it down, and
		/// SetGroundStundToZero ends the stun at the next check.
		/// </summary>
		private float m_ToUse_GroundStundAfterFalling = 0.0f;

		[Header("VFX")]
		[SerializeField] private GameObject m_Prefab_VFX_ReflectorShield;
		[SerializeField] private GameObject m_Prefab_VFX_ReflectorShield_Dissipate;

		[SerializeField] private GameObject m_Prefab_VFX_CycloneAttack;


		[BoxGroup("Sounds")]
		[FMODUnity.EventRef]
		public string sfx_Move;

		#region ReflectorShield
		[BoxGroup("Sounds_Shield")]
		[FMODUnity.EventRef]
		public string sfx_Sheid_Activate;
		[BoxGroup("Sounds_Shield")]
		[FMODUnity.EventRef]
		public string sfx_Sheid_Deactivate;
		#endregion ReflectorShield
		#region After NeedleHunter hit
		[BoxGroup("Sounds_AfterNeedleHunter_Hit")]
		[FMODUnity.EventRef]
		public string sfx_NeedleHunterHit_Dazed_Begin;
		[BoxGroup("Sounds_AfterNeedleHunter_Hit")]
		[FMODUnity.EventRef]
		public string sfx_NeedleHunterHit_Dazed_End; //At the end of it, would play the ending sound
		#endregion After NeedleHunter hit

		/// <summary>
		/// Start and end of the current flight, captured in FlyToTopCenter and read by the flight
		/// coroutine and by SetMovingAnimationAndDirrection.
		/// </summary>
		private Vector3 m_vec3FlyingStartPos;
		private Vector3 m_vec3FlyingEndPos;
		/// <summary>
		/// True while a flight tween runs; FinishPlayingConjure_Stop reads it to choose between the
		/// move and idle animations.
		/// </summary>
		private bool m_bCurrentlyMoving = false;
		private SeamstressEnitity m_myCombatEntity;


		private Coroutine m_Corutine_FlyLoop;

		#region get hut in air count no need
		private int mKnockdownCount = 0;
		#endregion get hut in air count no need

		/// <summary>
		/// Selects the attack set: 0, 1 or 2 map to AI_Attack_Random_Phase1/2/3. It is incremented
		/// on each phase change.
		/// </summary>
		private int mPhase = 0;

		#region Outside Field
		[Header("Outside Fields")]
		public Transform m_transfromFlyTowardsLocation_TopCenter;
		public Transform m_transfromFlyTowardsLocation_TopLeft;
		public Transform m_transfromFlyTowardsLocation_TopRight;

        public Transform m_transfromFlyTowardsLocation_CenterCenter;
		public Transform m_transfromFlyTowardsLocation_CenterLeft;
		public Transform m_transfromFlyTowardsLocation_CenterRight;

		public Transform m_transfromFlyTowardsLocation_BottomLeft;
		public Transform m_transfromFlyTowardsLocation_BottomRight;



		[SerializeField]
		private BulletHellController m_BulletHellController;

		public BulletHellController GetBulletHellController() { return m_BulletHellController; }

		[SerializeField]
		private BulletReflectiveController m_BulletReflectiveController;
		[SerializeField]
		private NeedleStichsController m_needleStichsController;
		[SerializeField]
		private FloatingChasingObjectManager m_FloatingChasingObjectManager;
		[SerializeField]
		private FloatingChasingObjectManager m_FloatingChasingObjectManager_CreateFour;



		#endregion Outside Field

		#region Child Field
		[Header("Child Fields")]
		[SerializeField] private Collider m_hurtBox;
		[SerializeField] private Collider m_hurtBox_WhenUnattackable;
		[SerializeField] private GameObject m_gameObject_ProjectileReflectionCollider;
		[SerializeField] private Animator m_animator;
		[SerializeField] private SeamstressInput m_SeamstressInput;
		[SerializeField] private GameObject m_gameObject_ProjectileReflectionCollider_Blocker;
		[SerializeField] private RalleLio.SpriteComponent m_SpriteComponent;
		#endregion Child Field

		#region Setting
		[Header("Settings")]
		public float m_fFlyDuration_ToTopPart = 2.0f;
		public float m_fFlyDuration_FromLeftToRight = 2.0f;
		/// <summary>
		/// Holds a duration in seconds, not a speed. Update_FlyToTopCenter advances at 1/value per
		/// second, so 2.0 makes a flight last about 2 seconds.
		/// </summary>
		private float m_fFlyToTopCenterSpeed = 1.0f;
		/// <summary>
		/// Maps linear 0..1 progress to eased 0..1 progress, so moves start and stop gently.
		/// </summary>
		AnimationCurve m_curveEaseInOut = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);   //EaseInOut

		private float m_fFlyLeftRight_Speed = 1.0f;
		/// <summary>
		/// Normalized position of the ping-pong fly loop, kept between 0 and 1.
		/// </summary>
		private float fCurrentPositionX;

		public float m_fAirStunByReflectorBullet = 3.0f;
		/// <summary>
		/// Copied into the countdown at the start of each ground stun.
		/// </summary>
		public float m_fGroundStundAfterFalling = 7.0f;
		public float m_fAttackAnimationTime = 3.0f;

		[SerializeField] private bool m_bTurnOnBlockerForReflection = true;

		public float m_fWaitBetweenAIAction = 1.0f;

		public int m_nHowManyBeforeNeedleHunter = 3;

		public float m_DurationToMoveWhileFiringPattern2 = 5.0f;
		#endregion Setting


		/// <summary>
		/// Non-null while a flight runs. FlyToTopCenter ignores new requests until HitStart clears
		/// it.
		/// </summary>
		private Coroutine _CoFlyToTop = null;
		public bool _InDamageGroundPhase = false;
		public bool _IsDoingAttack_BulletHell = false;
		/// <summary>
		/// Set when the boss starts falling. While it is true the AI loop restarts its iteration
		/// without attacking; FlyBackToTop clears it.
		/// </summary>
		private bool b_FallingFromHitByBulletReflect = false;
		public bool bStunned = false;


		private Coroutine _coCurrentlyInGroundStundMode;

		private bool[] m_AlreadyFired = new bool[7];

		/// <summary>
		/// Wait flags polled by the AI loop and the attack coroutines. Each is set when an action
		/// starts and cleared by that action's completion callback, by CoFlyBackToTop or by
		/// HitFinish.
		/// </summary>
		private bool m_AI_FlytoTop = false;
		private bool m_AI_FireBulletHellPattern = false;
		public bool m_AI_FireReflector = false;
		public bool m_AI_FireReflector_finish_Hit = false;
		private bool m_AI_NeedleStichs = false;
		private bool m_AI_MultiActions = false;


		private Coroutine m_Corutine_AI;

		#region Schoolgirl spawning
		[BoxGroup("SeamstressRevamp 2-8-19"), SerializeField] Seamstress_SchoolgirlSpawning _schoolgirlSpawning = null;
		#endregion

		
		/// <summary>
		/// Current slot: 0 top-left, 1 top-center, 2 top-right. AI_Attack_SpiralV1 can also leave
		/// 3, 4 or 5 for the center row.
		/// </summary>
		private int nCurrentLocation = 1;
		private VfxObject m_vfxObject_Shield = null;

		/// <summary>
		/// Attack coroutine handles. Each attack sets its own handle to null when it ends, and
		/// parent coroutines poll for that null. HitStart_StopCorutine stops and clears every one
		/// of them except m_CurrentAttackPhase.
		/// </summary>
		private Coroutine m_CurrentAttackPhase = null;
		private Coroutine mCorutine_CurrentAI_Attack = null;
		private Coroutine mCorutine_Snake = null;
		private Coroutine mCorutine_Blast = null;
		private Coroutine mCorutine_FiveSeaker = null;
		private Coroutine mCorutine_Spiral = null;
		private Coroutine mCorutine_NeedlTheading = null;

		/// <summary>
		/// Seconds the reflector shield stays up once AI_FireReflector raises it.
		/// </summary>
		[BoxGroup("SeamstressRevamp 2-8-19"), SerializeField] private float mShieldTimer = 6.0f;
		[BoxGroup("SeamstressRevamp 2-8-19"), SerializeField] private float mHowLongToWaitBeforeFiringNeedleHunter = 3.0f;
		/// <summary>
		/// Normal attacks run before the AI switches to the reflector branch instead.
		/// </summary>
		[BoxGroup("SeamstressRevamp 2-8-19"), SerializeField] private int _NormalAttackUsedBeforeNeedleHunter = 3;


		/// <summary>
		/// Counts normal attacks in the current cycle. It is reset on a phase change and in
		/// DoNeedleCycloneAttack.
		/// </summary>
		private int _NormalAttackUsed = 0;

		/// <summary>
		/// Pattern fired alongside the non-random needle stitch; -1 means no pattern.
		/// </summary>
		private int mBulletPatternIndex = -1;
		/// <summary>
		/// The phase attack pickers step through their cases in order rather than at random.
		/// Starting at -1 makes the first increment land on case 0.
		/// </summary>
		private int nCurrentAttack = -1;

		public enum MoveAnimationType
		{
			Normal,
			AfterCyclone,
			MAX
		}



		/// <summary>
		/// Makes the ground stun countdown exit on its next check, which then restores the hurt
		/// boxes and clears bStunned.
		/// </summary>
		public void SetGroundStundToZero()
		{
			m_ToUse_GroundStundAfterFalling = 0.0f;

		}


		#region Awake and Start
		/// <summary>
		/// Subscribes to the player-added event so that players who join later get the same Z lock;
		/// OnDestroy unsubscribes. The schoolgirl spawner falls back to a scene search when it is
		/// not assigned.
		/// </summary>
		private void Awake()
		{
			mCorutine_NeedlTheading = null;
			m_Corutine_AI = null;
			m_Corutine_FlyLoop = null;
			mCorutine_Spiral = null;
			mCorutine_FiveSeaker = null;
			mCorutine_Blast = null;
			mCorutine_Snake = null;
			mCorutine_CurrentAI_Attack = null;
			m_CurrentAttackPhase = null;
			m_Corutine_AI = null;
			m_Corutine_FlyLoop = null;

			CombatEnitityMainManager.GetInstance().OnAddedPlayer += SetZLockOnPlayerSpawn;

			if(_schoolgirlSpawning == null)
			{
				_schoolgirlSpawning = FindObjectOfType<Seamstress_SchoolgirlSpawning>();
			}
		}

		// Use this for initialization
		void Start()
		{
			// Locks all existing players and the boss to Z = -4.2. This must match the value in
			// SetZLockOnPlayerSpawn so that late joiners share the plane.
			m_myCombatEntity = GetComponent<SeamstressEnitity>();
			Player[] arrayPlayer = FindObjectsOfType<Player>() as Player[];
			for (int i = 0; i < arrayPlayer.Length; ++i)
			{
				arrayPlayer[i].ZNavLock.Enable(-4.2f);
			}
			m_myCombatEntity.ZNavLock.Enable(-4.2f);


			if (_DEBUG_InputButtons == false)
			{
				StartCoroutine(WaitThenStartAI());
			}
		}

		public void SetZLockOnPlayerSpawn(CombatEntity inPlayer)
		{
			inPlayer.ZNavLock.Enable(-4.2f);
		}

		/// <summary>
		/// Delays the AI start by 2 seconds.
		/// </summary>
		IEnumerator WaitThenStartAI()
		{
			yield return new WaitForSeconds(2.0f);
			StartAI();
		}

		private void OnDestroy()
		{
			if (m_vfxObject_Shield != null)
			{
				quaveLia.VfxManager.Get.KillVfxObject(m_vfxObject_Shield);
			}
			CombatEnitityMainManager.GetInstance().OnAddedPlayer -= SetZLockOnPlayerSpawn;
		}
		#endregion Awake and Start

		#region FlyLoop
		/// <summary>
		/// Only starts when no loop is running. It restarts at the midpoint (0.5) with a positive
		/// speed of 1/m_fFlyDuration_ToTopPart.
		/// </summary>
		private void StartFlyLoop()
		{
			if (m_Corutine_FlyLoop == null)
			{
				m_fFlyLeftRight_Speed = 1.0f / m_fFlyDuration_ToTopPart;
				fCurrentPositionX = 0.5f;
				m_Corutine_FlyLoop = StartCoroutine(Update_FlyLoop());
			}
		}
		private void StopFlyLoop()
		{
			StopCoroutine(m_Corutine_FlyLoop);
			m_Corutine_FlyLoop = null;
		}

		/// <summary>
		/// Resumes without resetting fCurrentPositionX or the speed sign, so motion continues from
		/// where it stopped.
		/// </summary>
		private void ContinueFlyLoop()
		{
			if (m_Corutine_FlyLoop == null)
			{
				m_Corutine_FlyLoop = StartCoroutine(Update_FlyLoop());

			}
		}

		/// <summary>
		/// Ping-pong along x only. Progress advances by speed*deltaTime; past 1 or 0 it is clamped
		/// and the speed sign flips. For example, at speed 0.5, progress 0.99 and a 0.05 s frame,
		/// progress becomes 1.015, is clamped to 1, and the speed becomes -0.5. Progress 0 is
		/// TopRight's x and 1 is TopLeft's x.
		/// </summary>
		IEnumerator Update_FlyLoop()
		{
			yield return null;
			while (true)
			{
				fCurrentPositionX += Time.deltaTime * m_fFlyLeftRight_Speed;
				float fX = m_curveEaseInOut.Evaluate(fCurrentPositionX);
				if(fCurrentPositionX >= 1.0f)
				{
					m_fFlyLeftRight_Speed *= -1.0f;
					fCurrentPositionX = 1.0f;
				}
				else if(fCurrentPositionX <= 0.0f)
				{
					m_fFlyLeftRight_Speed *= -1.0f;
					fCurrentPositionX = 0.0f;
				}

				float f_newX = Mathf.Lerp(m_transfromFlyTowardsLocation_TopRight.position.x, m_transfromFlyTowardsLocation_TopLeft.position.x, fX);
				float f_newY = transform.position.y;
				float f_newZ = transform.position.z;
				Vector3 newPos = new Vector3(f_newX, f_newY, f_newZ);
				transform.position = newPos;
				yield return null;
			}
		}

		/// <summary>
		/// Progress grows by deltaTime/duration. With a duration of 2, progress is 0.5 after 1
		/// second and reaches the end transform after about 2 seconds. Facing follows the sign of
		/// the x distance, and a distance of zero counts as left. After arrival the boss faces a
		/// randomly chosen player.
		/// </summary>
		IEnumerator Update_FlyToTopCenter(Action inActionFinish = null)
		{
			float fTimePassed = 0.0f;
			float fActualSpeed = 1.0f / m_fFlyToTopCenterSpeed;
			Vector3 currentValue;
			m_bCurrentlyMoving = true;
			yield return null;

			int nDirection = 0;
			{
				float fDirection = m_vec3FlyingEndPos.x - m_vec3FlyingStartPos.x;
				if(fDirection > 0.0f)
				{
					nDirection = 1;
				}
				else
				{
					nDirection = -1;
				}
			}

			while (fTimePassed <= 1.0f)
			{
				fTimePassed += Time.deltaTime * fActualSpeed;
				float fX = m_curveEaseInOut.Evaluate(fTimePassed);
				currentValue = Vector3.Lerp(m_vec3FlyingStartPos, m_vec3FlyingEndPos, fX);
				transform.position = currentValue;
				m_myCombatEntity.Facing.SetFacingFromSign(nDirection);

				yield return null;
			}

			m_myCombatEntity.SetShadowTrail(false, 0.0f);
			yield return null;

			Player[] allPlayer = FindObjectsOfType<Player>() as Player[];
			yield return null;

			int nPlayerToFace = UnityEngine.Random.Range(0, allPlayer.Length);
			Transform transfromPlayer = allPlayer[nPlayerToFace].transform;


			// Idle is skipped while a bullet pattern is active, so the conjure animation is not
			// overridden when a flight and a pattern overlap.
			if(m_AI_FireBulletHellPattern == false)
			{
				m_myCombatEntity.PlayAnimation("idle", 0.0f);
			}
			Vector3 direction = transfromPlayer.position - transform.position;
			if(direction.x > 0.0f)
			{
				m_myCombatEntity.Facing.FaceRight();
			}
			else
			{
				m_myCombatEntity.Facing.FaceLeft();
			}

			m_bCurrentlyMoving = false;

			// HitStart clears _CoFlyToTop before the callback runs, so the callback or the AI that
			// it releases can immediately request the next flight.
			HitStart();
			if(inActionFinish != null)
			{
				inActionFinish.Invoke();
			}

		}


		/// <summary>
		/// Plays the move animation that matches the type (MAX plays none), turns on the shadow
		/// trail with the x direction, plays the move sound, and faces right only when the end
		/// point is to the right.
		/// </summary>
		private void SetMovingAnimationAndDirrection(MoveAnimationType inAnimationType = MoveAnimationType.Normal)
		{
			Vector3 direction = m_vec3FlyingEndPos - m_vec3FlyingStartPos;
			if(inAnimationType == MoveAnimationType.Normal)
			{
				m_myCombatEntity.PlayAnimation("move", 0.0f);
			}
			else if(inAnimationType == MoveAnimationType.AfterCyclone)
			{
				m_myCombatEntity.PlayAnimation("move_AfterCyclone", 0.0f);
			}

			m_myCombatEntity.SetShadowTrail(true, direction.x);
            RCGAudio.instance.PlayOneShot(sfx_Move, transform.position);

			if (direction.x > 0.0f)
			{
				m_myCombatEntity.Facing.FaceRight();
			}
			else
			{
				m_myCombatEntity.Facing.FaceLeft();
			}
		} 
		#endregion FlyLoop

		/// <summary>
		/// Flies to any transform, not just top center; inSpeed is the duration in seconds. Gravity
		/// and velocity are zeroed so physics does not fight the tween, and the hurt box is off
		/// with the unattackable box on during the move. The request is dropped, and its callback
		/// is never called, if a flight is already running.
		/// </summary>
		public void FlyToTopCenter(Transform inTransformGoto, float inSpeed, Action inActionFinish = null, MoveAnimationType inMoveAnimationType = MoveAnimationType.Normal)
		{
			if (_CoFlyToTop != null)
			{
				return;
			}

			m_fFlyToTopCenterSpeed = inSpeed;
			m_vec3FlyingStartPos = transform.position;
			m_vec3FlyingEndPos = inTransformGoto.position;

			SetMovingAnimationAndDirrection(inMoveAnimationType);

			m_myCombatEntity.EntityPhysics.Gravity = new Vector3();
			m_myCombatEntity.EntityPhysics.Velocity = new Vector3(0.0f, 0.0f, 0.0f);
			m_myCombatEntity.EntityPhysics.ApplyGravity = false;

			SetCanBeHurt(false);

			_CoFlyToTop = StartCoroutine(Update_FlyToTopCenter(inActionFinish));
		}






		#region Get Hit have reflected back
		/// <summary>
		/// Counts as a hit only after the reflected bullet has bounced once, and then switches the
		/// entity into the hit-in-air-to-fall state.
		/// </summary>
		public void HitByBulletReflect_Callback(Collider2D other = null)
		{
			if (m_BulletReflectiveController.HadBounceOnce() == true)
			{
				HitByBulletReflect_OnCall();
			}
		}

		public void HitByBulletReflect_OnCall()
		{
			m_myCombatEntity.ChangeState<SeamstressGetHit_HitInAirToFall>(100);
		}

		IEnumerator HitByBulletReflect_Reaction()
		{
			Debug.Log("HitByBulletReflect_Reaction play animation here");
			yield return new WaitForSeconds(m_fAirStunByReflectorBullet);
			HitByBulletReflect();
		}

		void HitByBulletReflect()
		{
		}


		#endregion Get Hit have reflected back



		#region FallingAndGroundStun
		/// <summary>
		/// Same body as GoingIntoFallingState. The latch makes either call a one-time setup per
		/// fall: it raises the falling flag that pauses the AI loop and turns off the reflection
		/// collider and the shield.
		/// </summary>
		public void GoingIntoGetHitBeforeFalling()
		{
			if (mbFlagOnGround == false)
			{
				mbFlagOnGround = true;

				b_FallingFromHitByBulletReflect = true;
				m_gameObject_ProjectileReflectionCollider.SetActive(false);
				SetReflectorShield(false);
			}
		}


		public void GoingIntoFallingState()
		{
			if (mbFlagOnGround == false)
			{
				mbFlagOnGround = true;

				b_FallingFromHitByBulletReflect = true;
				m_gameObject_ProjectileReflectionCollider.SetActive(false);
				SetReflectorShield(false);
			}
		}


		void OnCollisionEnter(Collision other)
		{
		}

		#region not used
		/// <summary>
		/// Waits for the current animation to end. If stamina remains, it plays the getup animation
		/// and enters the dazed state with a ground stun; otherwise it switches to the lie state.
		/// </summary>
		IEnumerator AirHitAndFall()
		{
			yield return null;
			while (m_myCombatEntity.IsAnimFinished() == false)
			{
				yield return null;
			}
				
			if (m_myCombatEntity.Stamina > 0)
			{
				m_myCombatEntity.PlayAnimation("gethitfloating_getup", 0.0f);
				yield return null;
				while (m_myCombatEntity.IsAnimFinished() == false)
				{
					yield return null;
				}


				RCGAudio.instance.PlayOneShot(sfx_NeedleHunterHit_Dazed_Begin, this.transform.position);
				bStunned = true;

				SetCanBeHurt(true, false);
				m_myCombatEntity.ChangeState<SeamstressStandingDazed>();
				StartCoroutine(CurrentlyInGroundStundMode());
			}
			else
			{
				m_myCombatEntity.ChangeState<SeamstressLie>();
			}
		}
        #endregion
		#endregion FallingAndGroundStun

        #region firing needle cyclone
        /// <summary>
        /// Guarded by the coroutine handle so repeated calls do not stack countdowns.
        /// SetCanBeHurt(true, false) turns the main hurt box on and the unattackable box off.
        /// </summary>
        public void StartCurrentlyInGroundStundMode()
		{
			if(_coCurrentlyInGroundStundMode == null)
			{
				RCGAudio.instance.PlayOneShot(sfx_NeedleHunterHit_Dazed_Begin, this.transform.position);
				bStunned = true;

				SetCanBeHurt(true, false);
				_coCurrentlyInGroundStundMode = StartCoroutine(CurrentlyInGroundStundMode());
			}

		}

		/// <summary>
		/// When the countdown ends, SetCanBeHurt(false, true) turns both hurt boxes off, and
		/// clearing the handle allows the next stun to start.
		/// </summary>
		IEnumerator CurrentlyInGroundStundMode()
		{
			DebugLog("seamstress CurrentlyInGroundStundMode");
			m_ToUse_GroundStundAfterFalling = m_fGroundStundAfterFalling;
			while (m_ToUse_GroundStundAfterFalling > 0.0f)
			{
				m_ToUse_GroundStundAfterFalling -= Time.deltaTime;
				yield return null;
			}
			DebugLog("seamstress after groundstundAfterFalling timer finish");
			SetCanBeHurt(false, true);
			bStunned = false;

			_coCurrentlyInGroundStundMode = null;
		}


		/// <summary>
		/// Turns both hurt boxes off and clears the ground latch so a later fall runs its setup
		/// again. Zeroing _NormalAttackUsed makes a full set of normal attacks come before the next
		/// reflector, and the current stamina is recorded in _HP_LastFall.
		/// </summary>
		public void DoNeedleCycloneAttack()
		{
			SetCanBeHurt(false, true);
			RCGAudio.instance.PlayOneShot(sfx_NeedleHunterHit_Dazed_End, this.transform.position);

			DebugLog("After One Shot");
			m_myCombatEntity.PlayAnimation("needlecyclone", 0.0f);
            mbFlagOnGround = false;

			_NormalAttackUsed = 0;
			m_myCombatEntity._HP_LastFall = m_myCombatEntity.Stamina;
		}

		/// <summary>
		/// From animation event
		/// </summary>
		public void TurnOnHitBoxForCyclone()
		{
		}




		void DebugLog(string szDebugLog)
		{
			Debug.LogFormat("<color=#00ff00ff>SeamstressController</color> : {0}", szDebugLog);
		}


		/// <summary>
		/// Spawns the cyclone VFX at the boss position, when a prefab is assigned, and shakes the
		/// camera by 0.15.
		/// </summary>
		public void EmitVFXForCyclone()
		{
			if (m_Prefab_VFX_CycloneAttack != null)
			{
				quaveLia.VfxManager.Get.PlayInWorld(m_Prefab_VFX_CycloneAttack, quaveLia.VfxManager.Flags.None, transform.position, true, null, -1000);
			}

			Singleton<GameplayCamera>.instance.Shake(0.15f);
		}

		/// <summary>
		/// Clearing the falling flag lets the AI loop pass its falling checks again once the boss
		/// is back up top.
		/// </summary>
		public void FlyBackToTop()
		{
			StartCoroutine(CoFlyBackToTop(MoveAnimationType.AfterCyclone));
			SetCanBeHurt(false, true);
			b_FallingFromHitByBulletReflect = false;
		}



		/// <summary>
		/// Resets the slot to top center, waits for the flight, and then ends the reflector
		/// sequence as a hit. The AI loop sees m_AI_FireReflector_finish_Hit and sets
		/// nCurrentLocation to 1. Nulling m_CurrentAttackPhase and the stitch flag releases any
		/// wait on them.
		/// </summary>
		IEnumerator CoFlyBackToTop(MoveAnimationType inMoveAnimationtype = MoveAnimationType.Normal)
		{
			nCurrentLocation = 1;
			AI_FlyToTheTopCenter(m_transfromFlyTowardsLocation_TopCenter, 2.0f, inMoveAnimationtype);

			while (m_AI_FlytoTop == true)
			{
				yield return null;
			}

			AI_FireReflector_End_Hit();

			m_CurrentAttackPhase = null;

			m_AI_FireReflector = false;
			m_AI_NeedleStichs = false;

			SetReflectorShield(false);

		}
		#endregion firing needle cyclone

		#region AI
		public void StartAI()
		{
			m_Corutine_AI = StartCoroutine(RunningAIV3());
		}

		public void StopAI()
		{
			if (m_Corutine_AI != null)
			{
				StopCoroutine(m_Corutine_AI);
				m_Corutine_AI = null;
			}
		}


		/// <summary>
		/// Picks a top slot from 0..2 (the upper bound of Random.Range is exclusive) that differs
		/// from the current one, and flies there over 2 seconds. From center (1) it goes to 0 or 2;
		/// from a center-row slot (3 to 5) any of the three can be chosen.
		/// </summary>
		private void RunningAIV2_LocationChange()
		{
			Transform transformLocationToMove = m_transfromFlyTowardsLocation_TopCenter;
			int nRandom = UnityEngine.Random.Range(0, 3);
			while (nRandom == nCurrentLocation)   //avoid picking the same posiiton
			{
				nRandom = UnityEngine.Random.Range(0, 3);
			}

			if (nCurrentLocation != nRandom)
			{
				nCurrentLocation = nRandom;
				switch (nCurrentLocation)
				{
					case 0:
						transformLocationToMove = m_transfromFlyTowardsLocation_TopLeft;
						break;
					case 1:
						transformLocationToMove = m_transfromFlyTowardsLocation_TopCenter;
						break;
					case 2:
						transformLocationToMove = m_transfromFlyTowardsLocation_TopRight;
						break;
					default:
						break;
				}
				AI_FlyToTheTopCenter(transformLocationToMove, 2.0f);
			}
		}


		/// <summary>
		/// Each iteration waits out any hit-in-air state and skips ahead while falling,
		/// repositions, handles a pending phase change, spawns a schoolgirl, and then runs one
		/// attack or one reflector sequence. With _NormalAttackUsedBeforeNeedleHunter = 3 the order
		/// is attack, attack, attack, reflector. The counter is reset only by DoNeedleCycloneAttack
		/// or a phase change, so the reflector repeats until one of those happens.
		/// </summary>
		private IEnumerator RunningAIV3()
		{
			Debug.Log("AI - Start");
			AI_FlyToTheTopCenter(m_transfromFlyTowardsLocation_TopCenter, 2.0f);
			SetCanBeHurt(false, true);
			while (m_AI_FlytoTop == true)
			{
				yield return null;
			}
			Debug.Log("m_AI_FlytoTop done");

			while (true)
			{
				// Muzzles are forced off after every wait so none stays on from an interrupted
				// pattern.
				m_BulletHellController.ForceTurnOffMuzzle();
				yield return null;
				while (IsCurrentlyInState_GetHitInAir())
				{
					yield return null;
				}

				m_BulletHellController.ForceTurnOffMuzzle();
				if (b_FallingFromHitByBulletReflect == true)
				{
					continue;
				}

				#region Can go anywhere in the top of the screen
				m_myCombatEntity._StartOfFight_CanNotBeHit = false;
				RunningAIV2_LocationChange();

				while (m_AI_FlytoTop == true)
				{
					yield return null;
				}
				#endregion Can go anywhere in the top of the screen

				m_BulletHellController.ForceTurnOffMuzzle();
				while (IsCurrentlyInState_GetHitInAir())
				{
					yield return null;

				}

				if (b_FallingFromHitByBulletReflect == true)
				{
					continue;
				}


				bool bPhaseChange = false;

				// A phase change is taken when the entity has set _CanNotGetHit. nCurrentAttack
				// goes back to -1 so the new phase starts at its first attack, and the dialog
				// index is mPhase - 1, so the first change uses 0.
				if (m_myCombatEntity._CanNotGetHit == true)
				{
					bPhaseChange = true;
				}

				if (bPhaseChange == true)
				{
					m_myCombatEntity._ChangingPhase = false;
					++mPhase;
					nCurrentAttack = -1;
					_NormalAttackUsed = 0;

					m_myCombatEntity.PlayAnimation("laugh", 0.0f);
					m_myCombatEntity.PlayPhaseChangeAudio(m_myCombatEntity.m_HealthPhase);
                    //show the dialog
                    UI_DialogSystem.instance.AddDialogMessage("Hibari", DialogTypes.Gloat, mPhase - 1);

                    yield return null;
					// The boss stays untouchable until the laugh animation ends; then the flag
					// clears and the state machine is forced to idle.
					while (m_myCombatEntity.IsAnimFinished() == false)
					{
						yield return null;
					}
					m_BulletHellController.ForceTurnOffMuzzle();

					m_myCombatEntity._CanNotGetHit = false;
					m_myCombatEntity.Fsm.ChangeState<SeamstressIdle>();
				}


				while (IsCurrentlyInState_GetHitInAir())
				{
					yield return null;
				}

				m_BulletHellController.ForceTurnOffMuzzle();
				if (b_FallingFromHitByBulletReflect == true)
				{
					continue;
				}



				// spawns schoolgirl every round of attacks
				_schoolgirlSpawning.SpawnSchoolGirl_FromSeamstress();


				#region single after random before needle hunter
				 if (_NormalAttackUsed < _NormalAttackUsedBeforeNeedleHunter)
				{
					++_NormalAttackUsed;
					// Only phases 0, 1 and 2 start an attack. The loop then polls
					// m_CurrentAttackPhase, which each phase coroutine nulls at its end.
					switch (mPhase)
					{
						case 0:
							m_CurrentAttackPhase = StartCoroutine(AI_Attack_Random_Phase1());
							break;
						case 1:
							m_CurrentAttackPhase = StartCoroutine(AI_Attack_Random_Phase2());
							break;
						case 2:
							m_CurrentAttackPhase = StartCoroutine(AI_Attack_Random_Phase3());
							break;
					}
					while (m_CurrentAttackPhase != null)
					{
						yield return null;
					}

					m_BulletHellController.ForceTurnOffMuzzle();

					CheckForAllPlayerDeathThenDoTauntAnimation();
				}
				else
				{
					// Waits until m_AI_FireReflector is cleared by the missed or hit callback, or
					// by CoFlyBackToTop. On a hit the boss has flown back to top center, hence
					// slot 1.
					AI_FireReflector();
					while (m_AI_FireReflector == true)
					{
						yield return null;
					}
					m_BulletHellController.ForceTurnOffMuzzle();

					if (m_AI_FireReflector_finish_Hit == true)
					{
						m_AI_FireReflector_finish_Hit = false;
						nCurrentLocation = 1;
					}
					m_AI_FireReflector_finish_Hit = false;
					CheckForAllPlayerDeathThenDoTauntAnimation();

				}
				#endregion single after random before needle hunter
			}
		}

		#region First Attack load
		/// <summary>
		/// Raises the fly flag before the flight starts; AI_FlyToTheTopCenter_End lowers it, and
		/// also _InDamageGroundPhase, when the flight completes.
		/// </summary>
		private void AI_FlyToTheTopCenter(Transform inGoToLocation, float fDuration, MoveAnimationType inMoveType = MoveAnimationType.Normal)
		{
			m_AI_FlytoTop = true;
			FlyToTopCenter(inGoToLocation, fDuration, AI_FlyToTheTopCenter_End, inMoveType);
		}

		private void AI_FlyToTheTopCenter_End()
		{
			_InDamageGroundPhase = false;
			m_AI_FlytoTop = false;
		}


		/// <summary>
		/// The index selects a pattern in BulletHellController, which calls
		/// AI_FireAttackPattern_End when done. fWaitBeforeFiring is passed through, and 0 is used
		/// where the pattern must start together with a move.
		/// </summary>
		private void AI_FireAttackPattern(int index, float fWaitBeforeFiring = 1.0f)
		{
			_IsDoingAttack_BulletHell = true;
			m_AI_FireBulletHellPattern = true;
			m_myCombatEntity.PlayAnimation("conjure_start", 0.0f);
			m_myCombatEntity.SetShadowTrail(false, 0.0f);
			m_BulletHellController.FireBulletHell(index, AI_FireAttackPattern_End, fWaitBeforeFiring);
		}

		/// <summary>
		/// _IsDoingAttack_BulletHell clears at once, but m_AI_FireBulletHellPattern stays true
		/// until the conjure_stop animation finishes, so attack waits also cover that animation.
		/// </summary>
		private void AI_FireAttackPattern_End()
		{
			_IsDoingAttack_BulletHell = false;
			m_myCombatEntity.PlayAnimation("conjure_stop", 0.0f);
			StartCoroutine(FinishPlayingConjure_Stop());
		}

		IEnumerator FinishPlayingConjure_Stop()
		{
			yield return null;
			while (m_myCombatEntity.Animator.IsAnimFinished() == false)
			{
				yield return null;
			}

			m_AI_FireBulletHellPattern = false;

			// A pattern can end mid-flight, for example when a move and a pattern were started
			// together, so the move animation is restored instead of idle.
			if(m_bCurrentlyMoving == true)
			{
				SetMovingAnimationAndDirrection(MoveAnimationType.Normal);
			}
			else
			{
				m_myCombatEntity.PlayAnimation("idle", 0.0f);
			}
		}

		/// <summary>
		/// Both outcome callbacks go to the controller. The shield must be raised before the
		/// blocker is activated: SetReflectorShield returns early when the blocker is already
		/// active, which would skip the shield VFX and sound. The needle hunter animation follows
		/// after mHowLongToWaitBeforeFiringNeedleHunter seconds.
		/// </summary>
		private void AI_FireReflector()
		{
			m_AI_FireReflector = true;
			m_AI_FireReflector_finish_Hit = false;

			SetCanBeHurt(false, true);

			m_BulletHellController.FireReflector(AI_FireReflector_End_Missed, AI_FireReflector_End_Hit);


			SetReflectorShieldForSetTimer(mShieldTimer);
			if(m_bTurnOnBlockerForReflection == true)
			{
				m_gameObject_ProjectileReflectionCollider_Blocker.SetActive(true);
			}


			StartCoroutine(WaitTilFire_NeedleHunter());
		}

		IEnumerator WaitTilFire_NeedleHunter()
		{
			yield return new WaitForSeconds(mHowLongToWaitBeforeFiringNeedleHunter);

			m_myCombatEntity.PlayAnimation("needlehunter", 0.0f);
			yield return null;
			while (m_myCombatEntity.IsAnimFinished() == false)
			{
				yield return null;
			}
			m_myCombatEntity.PlayAnimation("idle", 0.0f);
		}

		/// <summary>
		/// Fires the needle hunter and enables the reflection collider. SetCanBeHurt(false, false)
		/// leaves only the unattackable box active.
		/// </summary>
		public void AI_FireReflector_Now()
		{
			m_BulletHellController.Fire_NeedleHunter();
			m_gameObject_ProjectileReflectionCollider.SetActive(true);
			SetCanBeHurt(false, false);
		}

		/// <summary>
		/// The guard makes a hit win over a miss. A miss after a hit only disables the collider,
		/// while a hit after a miss still sets finish_Hit.
		/// </summary>
		private void AI_FireReflector_End_Missed()
		{
			if (m_AI_FireReflector_finish_Hit == false)
			{
				m_AI_FireReflector = false;
				m_AI_FireReflector_finish_Hit = false;
				SetReflectorShield(false);
			}
			m_gameObject_ProjectileReflectionCollider.SetActive(false);
		}
		private void AI_FireReflector_End_Hit()
		{
			if (m_AI_FireReflector_finish_Hit == false)
			{
				m_AI_FireReflector = false;
				m_AI_FireReflector_finish_Hit = true;
				SetReflectorShield(false);
			}
			m_gameObject_ProjectileReflectionCollider.SetActive(false);
		}



		private void AI_FireNeedleStich()
		{
			m_AI_NeedleStichs = true;

			#region Random
			m_needleStichsController.StartShooting(AI_FireNeedleStich_End, true);
			#endregion Random
		}

		/// <summary>
		/// Stores the pattern index for FireNeedleStichWithBullet, which the stitch controller
		/// calls back per thread.
		/// </summary>
		private void AI_FireNeedleStich_NonRandom(int inNeedleStichIndex = 0, int inBulletPatternIndex = -1)
		{
			m_AI_NeedleStichs = true;
			mBulletPatternIndex = inBulletPatternIndex;
			m_needleStichsController.StartShooting(AI_FireNeedleStich_End, false, inNeedleStichIndex, FireNeedleStichWithBullet);

		}

		/// <summary>
		/// Stitch index 0 or 1 and pattern 0, 1 or 2, since both Random.Range upper bounds are
		/// exclusive.
		/// </summary>
		private void AI_FireNeedleStichWithBulletsRandom()
		{
			AI_FireNeedleStich_NonRandom(UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 3));
		}

		/// <summary>
		/// THIS IS CONNECTED TO NEEDLESTICH sTART SHOOTING
		/// </summary>
		private void FireNeedleStichWithBullet(int WhichThreadIsShooting)
		{
			// A pattern fires only when thread 2 reports and a pattern index was set (>= 0).
			if (WhichThreadIsShooting == 2 && mBulletPatternIndex >= 0)
			{
				AI_FireAttackPattern(mBulletPatternIndex, 1.0f);
			}
		}
		
		private void AI_FireNeedleStich_End()
		{
			// While _InDamageGroundPhase is true the stitch flag stays raised, so waits on it
			// continue until CoFlyBackToTop clears it.
			if (_InDamageGroundPhase == false)
			{
				m_AI_NeedleStichs = false;
			}
		}
		#endregion First Attack load
		#region Turn On And Off Reflector Shield
		/// <summary>
		/// The off timer is not cancelled, so a timer started earlier still lowers the shield when
		/// it expires, even if the shield was raised again since.
		/// </summary>
		private void SetReflectorShieldForSetTimer(float fTimer)
		{
			SetReflectorShield(true);
			StartCoroutine(WaitThenTurnOff(fTimer));
		}

		IEnumerator WaitThenTurnOff(float fTimerToWait)
		{
			yield return new WaitForSeconds(fTimerToWait);
			SetReflectorShield(false);
		}

		/// <summary>
		/// Returns early when the blocker is already in the requested state, so repeated calls add
		/// no VFX or sound. Turning it off stops the shield VFX and plays the dissipate VFX at the
		/// blocker's position.
		/// </summary>
		private void SetReflectorShield(bool bEnable)
		{
			if (m_gameObject_ProjectileReflectionCollider_Blocker.activeSelf == bEnable)
			{
				return;
			}

			if (bEnable == true)
			{
				m_gameObject_ProjectileReflectionCollider_Blocker.SetActive(true);

				m_vfxObject_Shield = VfxManager.Get.Play(m_Prefab_VFX_ReflectorShield, m_gameObject_ProjectileReflectionCollider_Blocker.transform, VfxManager.Flags.InheritParentPosition | VfxManager.Flags.InheritParentRotation | VfxManager.Flags.UpdateRotation, default(Vector3), true, null, false);
                RCGAudio.instance.PlayOneShot(sfx_Sheid_Activate, transform.position);

			}
			else
			{
				m_gameObject_ProjectileReflectionCollider_Blocker.SetActive(false);

				if (m_vfxObject_Shield != null)
				{
					m_vfxObject_Shield.StopEmitting();
					m_vfxObject_Shield = null;
				}

				VfxManager.Get.PlayInWorld(m_Prefab_VFX_ReflectorShield_Dissipate, VfxManager.Flags.None, m_gameObject_ProjectileReflectionCollider_Blocker.transform.position, true, null, -1000);
                RCGAudio.instance.PlayOneShot(sfx_Sheid_Deactivate, transform.position);
			}
		}

		#endregion Turn On And Off Reflector Shield

		/// <summary>
		/// From left (0) it flies right and from right (2) it flies left. From center, or a
		/// center-row slot, it picks a side at random. The slot is updated at once, before the
		/// flight ends.
		/// </summary>
		private void RandomMovingBeforeFiring(float fDurationOfMove)
		{
			if (nCurrentLocation == 0)
			{
				AI_FlyToTheTopCenter(m_transfromFlyTowardsLocation_TopRight, fDurationOfMove, MoveAnimationType.Normal);
				nCurrentLocation = 2;
				return;
			}
			else if (nCurrentLocation == 2)
			{
				AI_FlyToTheTopCenter(m_transfromFlyTowardsLocation_TopLeft, fDurationOfMove, MoveAnimationType.Normal);
				nCurrentLocation = 0;
				return;
			}
			else
			{
				int nRandom = UnityEngine.Random.Range(0, 2);
				if (nRandom == 0)
				{
					AI_FlyToTheTopCenter(m_transfromFlyTowardsLocation_TopLeft, fDurationOfMove, MoveAnimationType.Normal);
					nCurrentLocation = 0;
					return;
				}
				else
				{
					AI_FlyToTheTopCenter(m_transfromFlyTowardsLocation_TopRight, fDurationOfMove, MoveAnimationType.Normal);
					nCurrentLocation = 2;
					return;
				}
			}
		}
		#endregion AI

		/// <summary>
		/// (true, any) gives the main box on and the unattackable box off; (false, false) gives the
		/// main box off and the unattackable box on; (false, true) turns both off.
		/// </summary>
		public void SetCanBeHurt(bool bCanBeHurt, bool bForceTurnOffUnattackable = false)
		{
			m_hurtBox.gameObject.SetActive(bCanBeHurt);

			if (bForceTurnOffUnattackable)
			{
				m_hurtBox_WhenUnattackable.gameObject.SetActive(false);
			}
			else
			{
				m_hurtBox_WhenUnattackable.gameObject.SetActive(!bCanBeHurt);
			}
		}

		#region Random AI
		/// <summary>
		/// Steps through cases 0, 1 and 2 in order. The first yield is followed by waits for the
		/// flight, the pattern and the stitches, and then the handle the AI loop polls is nulled.
		/// </summary>
		private IEnumerator AI_Attack_Random_Phase1()
		{
			++nCurrentAttack;
			if (nCurrentAttack >= 3)
			{
				nCurrentAttack = 0;
			}
			int nRandom = nCurrentAttack;
			switch (nRandom)
			{
				case 0:
					#region case 0
					AI_Attack_BurstV1();
					#endregion case 0
					break;
				case 1:
					AI_Attack_BlastV1();
					break;
				case 2:
					AI_Attack_FiveSeekersV1();
					break;
			}
			yield return null;
			while (m_AI_FlytoTop == true)
			{
				yield return null;
			}

			while (m_AI_FireBulletHellPattern == true)
			{
				yield return null;
			}
			while (m_AI_NeedleStichs == true)
			{
				yield return null;
			}

			m_CurrentAttackPhase = null;
		}
		/// <summary>
		/// Cycles cases 0 to 4 and waits until the started attack nulls mCorutine_CurrentAI_Attack.
		/// </summary>
		private IEnumerator AI_Attack_Random_Phase2()
		{
			++nCurrentAttack;
			if (nCurrentAttack >= 5)
			{
				nCurrentAttack = 0;
			}
			int nRandom = nCurrentAttack;
			switch (nRandom)
			{
				case 0:
					#region case 0
					mCorutine_CurrentAI_Attack = StartCoroutine(AI_Attack_NeedleTheadingV1(true, true));
					#endregion case 0
					break;
				case 1:
					mCorutine_CurrentAI_Attack = StartCoroutine(AI_Attack_SnakeV1());
					break;
				case 2:
					mCorutine_CurrentAI_Attack = StartCoroutine(AI_Attack_BlastV2());
					break;
				case 3:
					mCorutine_CurrentAI_Attack = StartCoroutine(AI_Attack_SpiralV1());
					break;
				case 4:
					mCorutine_CurrentAI_Attack = StartCoroutine(AI_Attack_FiveSeakersV2());
					break;
			}

			while (mCorutine_CurrentAI_Attack != null)
			{
				yield return null;
			}

			m_CurrentAttackPhase = null;
		}
		private IEnumerator AI_Attack_Random_Phase3()
		{
			// nCurrentAttack wraps to 0 when it reaches 5, so it steps 0 through 4 in turn.
			++nCurrentAttack;
			if (nCurrentAttack >= 5)
			{
				nCurrentAttack = 0;
			}
			int nRandom = nCurrentAttack;
			switch (nRandom)
			{
				case 0:
					#region case 0
					mCorutine_CurrentAI_Attack = StartCoroutine(AI_Attack_NeedleTheadingV2());
					#endregion case 0
					break;
				case 1:
					mCorutine_CurrentAI_Attack = StartCoroutine(AI_Attack_FlowerV2());
					break;
				case 2:
					mCorutine_CurrentAI_Attack = StartCoroutine(AI_Attack_SpiralV2());
					break;
				case 3:
					mCorutine_CurrentAI_Attack = StartCoroutine(AI_Attack_BlastV3());
					break;
				case 4:
					mCorutine_CurrentAI_Attack = StartCoroutine(AI_Attack_FiveSeakersV3());
					break;
				case 5:
					mCorutine_CurrentAI_Attack = StartCoroutine(AI_Attack_SnakeV2());
					break;
			}
			while (mCorutine_CurrentAI_Attack != null)
			{
				yield return null;
			}
			m_CurrentAttackPhase = null;
		}


		/// <summary>
		/// version 1, no flying
		/// </summary>
		private void AI_Attack_BurstV1()
		{
			AI_FireAttackPattern(2);
		}

		/// <summary>
		/// version 1, no flying
		/// </summary>
		private void AI_Attack_BlastV1()
		{
			AI_FireAttackPattern(0);
		}

		/// <summary>
		/// The move and the pattern start in the same frame, so the pattern fires while the boss
		/// crosses to the other side.
		/// </summary>
		private void AI_Attack_FiveSeekersV1()
		{
			RandomMovingBeforeFiring(2.0f);
			AI_FireAttackPattern(4, 0.0f);
		}

		/// <summary>
		/// version 1, no flying
		/// </summary>
		private IEnumerator AI_Attack_SnakeV1(bool bRemoveCorutineWhenDone = true)
		{
			AI_FireAttackPattern(5);
			while (m_AI_FireBulletHellPattern == true)
			{
				yield return null;
			}
			if (bRemoveCorutineWhenDone == true)
			{
				mCorutine_CurrentAI_Attack = null;
			}
			mCorutine_Snake = null;
		}

		/// <summary>
		/// The boss crosses to the other side over 5 seconds while pattern 0 fires.
		/// </summary>
		private IEnumerator AI_Attack_BlastV2(bool bRemoveCorutineWhenDone = true)
		{
			RandomMovingBeforeFiring(5.0f);
			AI_FireAttackPattern(0);
			while (m_AI_FlytoTop == true)
			{
				yield return null;
			}
			while (m_AI_FireBulletHellPattern == true)
			{
				yield return null;
			}
			if (bRemoveCorutineWhenDone == true)
			{
				mCorutine_CurrentAI_Attack = null;
			}
			mCorutine_Blast = null;
		}

		/// <summary>
		/// Runs the move-and-fire twice. The second RandomMovingBeforeFiring always flips sides,
		/// because the first left the slot at 0 or 2.
		/// </summary>
		private IEnumerator AI_Attack_FiveSeakersV2(bool bRemoveCorutineWhenFinish = true)
		{
			RandomMovingBeforeFiring(2.0f);
			AI_FireAttackPattern(4, 0.0f);
			while (m_AI_FlytoTop == true)
			{
				yield return null;
			}
			while (m_AI_FireBulletHellPattern == true)
			{
				yield return null;
			}
			while (m_AI_NeedleStichs == true)
			{
				yield return null;
			}

			yield return new WaitForSeconds(0.0f);

			RandomMovingBeforeFiring(2.0f);
			AI_FireAttackPattern(4, 0.0f);
			while (m_AI_FlytoTop == true)
			{
				yield return null;
			}
			while (m_AI_FireBulletHellPattern == true)
			{
				yield return null;
			}
			while (m_AI_NeedleStichs == true)
			{
				yield return null;
			}

			if (bRemoveCorutineWhenFinish == true)
			{
				mCorutine_CurrentAI_Attack = null;
			}
			mCorutine_FiveSeaker = null;
		}
		private IEnumerator AI_Attack_FlowerV2()
		{
			RandomMovingBeforeFiring(5.0f);
			AI_FireAttackPattern(3);
			while (m_AI_FlytoTop == true)
			{
				yield return null;
			}
			while (m_AI_FireBulletHellPattern == true)
			{
				yield return null;
			}
			while (m_AI_NeedleStichs == true)
			{
				yield return null;
			}
			mCorutine_CurrentAI_Attack = null;
		}

		/// <summary>
		/// From center it first goes to a side. It then starts pattern 7 (from the left) or 8 (from
		/// the right), waits the pre-fire delay, and travels down, across the bottom and up to the
		/// opposite top corner in legs of 2, 5 and 2 seconds.
		/// </summary>
		private IEnumerator AI_Attack_SpiralV2_A()
		{
			if (nCurrentLocation == 1)
			{
				int nRandom = UnityEngine.Random.Range(0, 2);
				if (nRandom == 0)
				{
					AI_FlyToTheTopCenter(m_transfromFlyTowardsLocation_TopLeft, 2.0f);
					nCurrentLocation = 0;

				}
				else
				{
					AI_FlyToTheTopCenter(m_transfromFlyTowardsLocation_TopRight, 2.0f);
					nCurrentLocation = 2;
				}
			}

			while (m_AI_FlytoTop == true)
			{
				yield return null;
			}

			Transform[] pathToTravel = new Transform[3];
			int nPatternToShoot = 1;
			if (nCurrentLocation == 0)
			{
				pathToTravel[0] = m_transfromFlyTowardsLocation_BottomLeft;
				pathToTravel[1] = m_transfromFlyTowardsLocation_BottomRight;
				pathToTravel[2] = m_transfromFlyTowardsLocation_TopRight;
				nCurrentLocation = 2;
				nPatternToShoot = 7;
			}
			else
			{
				pathToTravel[0] = m_transfromFlyTowardsLocation_BottomRight;
				pathToTravel[1] = m_transfromFlyTowardsLocation_BottomLeft;
				pathToTravel[2] = m_transfromFlyTowardsLocation_TopLeft;
				nCurrentLocation = 0;
				nPatternToShoot = 8;
			}

			float fWaitBeforeFiring = 1.0f;

			AI_FireAttackPattern(nPatternToShoot, fWaitBeforeFiring);

			yield return new WaitForSeconds(fWaitBeforeFiring);
			AI_FlyToTheTopCenter(pathToTravel[0], 2.0f);
			while (m_AI_FlytoTop == true)
			{
				yield return null;
			}
			AI_FlyToTheTopCenter(pathToTravel[1], 5.0f);
			while (m_AI_FlytoTop == true)
			{
				yield return null;
			}
			AI_FlyToTheTopCenter(pathToTravel[2], 2.0f);
			while (m_AI_FlytoTop == true)
			{
				yield return null;
			}

			while (m_AI_FireBulletHellPattern == true)
			{
				yield return null;
			}
			mCorutine_CurrentAI_Attack = null;
		}


		/// <summary>
		/// Visits four distinct slots out of the six top and center positions, never the starting
		/// one. The visited list reaches at most five entries, so the random search always finds a
		/// free slot. Each stop is a 0.5 second move followed by a full pattern 9.
		/// </summary>
		private IEnumerator AI_Attack_SpiralV1(bool bRemoveCorutineWhenFinish = true)
		{
			int nCurrentAttackLocation = nCurrentLocation;
			List<int> lst_AlreadyAtALocation = new List<int>();
			lst_AlreadyAtALocation.Add(nCurrentAttackLocation);
			for (int i = 0; i < 4; ++i)
			{
				int nRandom = nCurrentAttackLocation;
				while (lst_AlreadyAtALocation.Contains(nRandom) == true)
				{
					nRandom = UnityEngine.Random.Range(0, 6);
				}
				lst_AlreadyAtALocation.Add(nRandom);

				Transform transformToMoveTo = m_transfromFlyTowardsLocation_TopLeft;
				switch (nRandom)
				{
					case 0:
						transformToMoveTo = m_transfromFlyTowardsLocation_TopLeft;
						break;
					case 1:
						transformToMoveTo = m_transfromFlyTowardsLocation_TopCenter;
						break;
					case 2:
						transformToMoveTo = m_transfromFlyTowardsLocation_TopRight;
						break;
					case 3:
						transformToMoveTo = m_transfromFlyTowardsLocation_CenterLeft;
						break;
					case 4:
						transformToMoveTo = m_transfromFlyTowardsLocation_CenterCenter;
						break;
					case 5:
						transformToMoveTo = m_transfromFlyTowardsLocation_CenterRight;
						break;
					default:
						transformToMoveTo = m_transfromFlyTowardsLocation_TopLeft;
						break;
				}
				nCurrentAttackLocation = nRandom;
				nCurrentLocation = nRandom;


				AI_FlyToTheTopCenter(transformToMoveTo, 0.5f);
				while (m_AI_FlytoTop == true)
				{
					yield return null;
				}

				AI_FireAttackPattern(9);
				while (m_AI_FireBulletHellPattern == true)
				{
					yield return null;
				}
			}

			if (bRemoveCorutineWhenFinish == true)
			{
				mCorutine_CurrentAI_Attack = null;
			}
			mCorutine_Spiral = null;
		}
		private IEnumerator AI_Attack_BurstV2()
		{
			RandomMovingBeforeFiring(2.0f);
			AI_FireAttackPattern(2);
			while (m_AI_FlytoTop == true)
			{
				yield return null;
			}
			while (m_AI_FireBulletHellPattern == true)
			{
				yield return null;
			}
			mCorutine_CurrentAI_Attack = null;
		}

		/// <summary>
		/// Can spawn the chasing objects at all positions before starting the random needle
		/// stitches.
		/// </summary>
		private IEnumerator AI_Attack_NeedleTheadingV1(bool bRemoveCorutineWhenDone = true, bool bSpawnPincussion = false)
		{
			if (bSpawnPincussion == true)
			{
				m_FloatingChasingObjectManager.SpawnOnAllPosition();
			}

			AI_FireNeedleStich();
			while (m_AI_NeedleStichs == true)
			{
				yield return null;
			}
			if (bRemoveCorutineWhenDone == true)
			{
				mCorutine_CurrentAI_Attack = null;
			}
			mCorutine_NeedlTheading = null;
		}

		private IEnumerator AI_Attack_NeedleTheadingV2()
		{
			AI_FireNeedleStich();


			m_FloatingChasingObjectManager_CreateFour.SpawnOnAllPosition();
			while (m_AI_NeedleStichs == true)
			{
				yield return null;
			}
			mCorutine_CurrentAI_Attack = null;
		}

		/// <summary>
		/// Spawns the chasing objects, then runs SpiralV1 nested so that only mCorutine_Spiral
		/// signals its end.
		/// </summary>
		private IEnumerator AI_Attack_SpiralV2()
		{
			m_FloatingChasingObjectManager.SpawnOnAllPosition();
			mCorutine_Spiral = StartCoroutine(AI_Attack_SpiralV1(false));
			while (mCorutine_Spiral != null)
			{
				yield return null;
			}
			mCorutine_CurrentAI_Attack = null;
		}

		/// <summary>
		/// Blast and needle threading run in parallel. A second blast starts when the first ends,
		/// and the attack finishes only once both handles are null.
		/// </summary>
		private IEnumerator AI_Attack_BlastV3()
		{
			mCorutine_Blast = StartCoroutine(AI_Attack_BlastV2(false));

			mCorutine_NeedlTheading = StartCoroutine(AI_Attack_NeedleTheadingV1(false, false));

			while (mCorutine_Blast != null)
			{
				yield return null;
			}
			mCorutine_Blast = StartCoroutine(AI_Attack_BlastV2(false));

			while (mCorutine_Blast != null || mCorutine_NeedlTheading != null)
			{
				yield return null;
			}
			mCorutine_CurrentAI_Attack = null;
		}

		private IEnumerator AI_Attack_FiveSeakersV3()
		{
			mCorutine_FiveSeaker = StartCoroutine(AI_Attack_FiveSeakersV2(false));
			while (mCorutine_FiveSeaker != null)
			{
				yield return null;
			}

			mCorutine_CurrentAI_Attack = null;
		}

		/// <summary>
		/// Three snake patterns run one after another, each nested so the parent handle stays set
		/// until the last one.
		/// </summary>
		private IEnumerator AI_Attack_SnakeV2()
		{
			mCorutine_Snake = StartCoroutine(AI_Attack_SnakeV1(false));
			while (mCorutine_Snake != null)
			{
				yield return null;
			}

			mCorutine_Snake = StartCoroutine(AI_Attack_SnakeV1(false));
			while (mCorutine_Snake != null)
			{
				yield return null;
			}

			mCorutine_Snake = StartCoroutine(AI_Attack_SnakeV1(false));
			while (mCorutine_Snake != null)
			{
				yield return null;
			}

			mCorutine_CurrentAI_Attack = null;
		}

		/// <summary>
		/// Called from inside the AI coroutine. Stopping it there means the loop does not resume
		/// after its next yield, and the taunt plays instead.
		/// </summary>
		private void CheckForAllPlayerDeathThenDoTauntAnimation()
		{
			Debug.Log("CheckForAllPlayerDeathThenDoTauntAnimation()");
			if (m_myCombatEntity.bAllPlayerDead == true)
			{
				Debug.Log("CheckForAllPlayerDeathThenDoTauntAnimation() player is dead");
				StopCoroutine(m_Corutine_AI);
				m_myCombatEntity.PlayAnimation("SeamstressTauntAfterAllPlayerDeath_Start", 0.0f);
			}
		}

		/// <summary>
		/// Animation event of the hit animatino
		/// </summary>
		public void HitStart()
		{
			m_bCurrentlyMoving = false;
			if (_CoFlyToTop != null)
			{
				StopCoroutine(_CoFlyToTop);
				_CoFlyToTop = null;
			}
		}

		/// <summary>
		/// Animation event of the hit animatino
		/// </summary>
		public void HitStart_StopCorutine()
		{
			if (mCorutine_CurrentAI_Attack != null)
			{
				StopCoroutine(mCorutine_CurrentAI_Attack);
				mCorutine_CurrentAI_Attack = null;
			}
			if (mCorutine_Spiral != null)
			{
				StopCoroutine(mCorutine_Spiral);
				mCorutine_Spiral = null;
			}
			if (mCorutine_Blast != null)
			{
				StopCoroutine(mCorutine_Blast);
				mCorutine_Blast = null;
			}
			if (mCorutine_NeedlTheading != null)
			{
				StopCoroutine(mCorutine_NeedlTheading);
				mCorutine_NeedlTheading = null;
			}
			if (mCorutine_FiveSeaker != null)
			{
				StopCoroutine(mCorutine_FiveSeaker);
				mCorutine_FiveSeaker = null;
			}
			if (mCorutine_Snake != null)
			{
				StopCoroutine(mCorutine_Snake);
				mCorutine_Snake = null;
			}
		}

		/// <summary>
		/// Animation event of the hit animatino
		/// </summary>
		public void HitFinish()
		{
			m_AI_FlytoTop = false;
			m_AI_FireBulletHellPattern = false;
			m_AI_FlytoTop = false;
			m_AI_MultiActions = false;

			if (m_myCombatEntity._ChangingPhase == true)
			{
				m_myCombatEntity._ChangingPhase = false;
			}
		}
		#endregion AI

		/// <summary>
		/// Also checks the pending state, so the AI waits during the frame in which the transition
		/// into hit-in-air is queued but not yet applied.
		/// </summary>
		private bool IsCurrentlyInState_GetHitInAir()
		{
			return (m_myCombatEntity.Fsm.IsCurrentState<SeamstressGetHit_InAir>() || m_myCombatEntity.Fsm.IsNextState<SeamstressGetHit_InAir>());
		}
	}

}
