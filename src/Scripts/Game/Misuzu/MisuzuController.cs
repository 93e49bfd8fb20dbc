/*
 * Drives a shoulder tackle and a meteor jump by switching the Fsm between scripted states and
 * turning the AI brain off while they run. Trigger and collision callbacks record the turn-around
 * zone Misuzu is in, ceiling and floor contact, and pillar hits, in public fields that other code
 * can read. Each attack starts by zeroing input, disabling the brain and changing state.
 * EndMeteor, or a pillar hit during the running tackle, re-enables the brain and returns to
 * EnemyIdle.
 */
using UnityEngine;
using NaughtyAttributes;
using VALLARIA;

namespace VALLARIA
{
	public class MisuzuController : MonoBehaviour
	{
		[SerializeField]
		[BoxGroup("Self Attachment")]
		Fsm mFSM;

		[SerializeField]
		[BoxGroup("Self Attachment")]
		Fsm_AIBrain mFSM_AIBrain;

		[SerializeField]
		[BoxGroup("Self Attachment")]
		EnemyEnitity mEnemyEntity;

		[SerializeField]
		[BoxGroup("Self Attachment")]
		EnemyInput mEnemyInput;

		[SerializeField]
		[BoxGroup("Self Attachment")]
		EnemyEnitity mMisuzuEntity;

		[HideInInspector]
		public int mnDirectionToChase_SholderTackle = 0;


		[BoxGroup("Meteor")]
		public AnimationCurve mAnimationCurve_AirMoving;

		[BoxGroup("Meteor")]
		public float mfMeteor_JumpSpeed = 1f;

		[BoxGroup("Meteor")]
		public float mfMeteor_JumpTilHeight = 10f;

		[BoxGroup("Meteor")]
		public float mfMeteor_AirTime = 10f;

		[BoxGroup("Meteor")]
		public float mfMeteor_AimAhead_X = 1.5f;

		[BoxGroup("Meteor")]
		public float mfMeteor_AimAhead_Z = 10f;

		[BoxGroup("Meteor")]
		public float mfMeteor_FallSpeed = 1f;

		[BoxGroup("Meteor")]
		[HideInInspector]
		public bool mbMeteor_CollideWithCeiling = false;

		[BoxGroup("Meteor")]
		[HideInInspector]
		public bool mbMeteor_CollideWithFloor = false;

		[HideInInspector]
		public bool mbMeteor_HitSomeoneWhileLanding = false;

		[HideInInspector]
		public bool mbMeteorAttack = false;


		void Start()
		{	

		}


		void OnTriggerEnter(Collider inCollider)
		{
			// The left zone sets 1 and the right zone sets -1. A running tackle switches to the
			// turning state.
			if(inCollider.name == "LeftCollisionRunningTurnAround")
			{
				mnDirectionToChase_SholderTackle = 1;

				if(mFSM.IsCurrentState<Misuzu_ShoulderTackle_Running>())
				{
					mFSM.ChangeState<Misuzu_ShoulderTackle_Turning>();
				}
			}
			else if(inCollider.name == "RightCollisionRunningTurnAround")
			{
				mnDirectionToChase_SholderTackle = -1;

				if(mFSM.IsCurrentState<Misuzu_ShoulderTackle_Running>())
				{
					mFSM.ChangeState<Misuzu_ShoulderTackle_Turning>();
				}
			}

		}


		void OnTriggerExit(Collider inCollider)
		{
			switch(inCollider.name)
			{
			case "LeftCollisionRunningTurnAround":
			case "RightCollisionRunningTurnAround":
				{
					// Clearing to 0 on exit makes the next tackle take its direction from the
					// target's position instead.
					mnDirectionToChase_SholderTackle = 0;
				}break;
			default:break;
			}
		}

		void OnCollisionEnter(Collision inCollision)
		{
			if(inCollision.gameObject.name.StartsWith("Pillar"))
			{
				// A pillar only counts during the running state. It knocks Misuzu down, removes
				// the pillar and gives control back to the AI.
				if(mFSM.IsCurrentState<Misuzu_ShoulderTackle_Running>())
				{
					mMisuzuEntity.ReactKnockdown();
					inCollision.gameObject.SetActive(false);

					mFSM_AIBrain.enabled = true;
					mnDirectionToChase_SholderTackle = 0;
					mFSM.ChangeState<EnemyIdle>();
				}
			}
			else if(inCollision.gameObject.name == "Ceiling")
			{
				mbMeteor_CollideWithCeiling = true;
				// Clearing the floor flag here means it turns true again only from a floor contact
				// after the ceiling hit.
				mbMeteor_CollideWithFloor = false;
			}
			else if(inCollision.gameObject.name == "Floor")
			{
				mbMeteor_CollideWithFloor = true;
			}
		}

		void StartSholderTackle()
		{
			Debug.LogFormat("<color=#990000ff>MisuzuController</color> Direction = {0}", mnDirectionToChase_SholderTackle);

			if(mnDirectionToChase_SholderTackle == 0)
			{
				// Example: target x 3, own x 5 gives -2, so the direction is -1. Equal x gives 1.
				float lfDirection = mMisuzuEntity._target.transform.position.x - transform.position.x;

				if(lfDirection >= 0)
				{
					mnDirectionToChase_SholderTackle = 1;
				}
				else
				{
					mnDirectionToChase_SholderTackle = -1;
				}
			}

			mEnemyInput.Move(0, 0);
			// The brain is disabled before the state change so AI movement cannot override the
			// scripted states.
			mFSM_AIBrain.enabled = false;
			mFSM.ChangeState<Misuzu_ShoulderTackle_Start>(100);
		}

		void StartMeteor()
		{
			mbMeteorAttack = true;

			//Make sure no AI control the misuzu controller
			//At the same time disable all action when the misuzu jump up (Shoulder Tackle etc)
			mEnemyInput.Move(0, 0);
			mFSM_AIBrain.enabled = false;

			mbMeteor_CollideWithCeiling = false;

			mMisuzuEntity.DisableAirControl();
			mMisuzuEntity.DisableGroundControl();
			// With zero gravity and velocity, the meteor states alone move the body.
			mMisuzuEntity.EntityPhysics.Gravity = Vector3.zero;
			mMisuzuEntity.EntityPhysics.Velocity = Vector3.zero;

			mbMeteor_HitSomeoneWhileLanding = false;
			mFSM.ChangeState<Misuzu_Meteor_JumpUpStart>(100);
		}

		public void EndMeteor()
		{
			// Gravity is restored, but only ground control is re-enabled. Air control stays
			// disabled.
			mMisuzuEntity.EntityPhysics.Gravity = new Vector3(0f, -9.8f, 0f);
			mMisuzuEntity.EntityPhysics.Velocity = Vector3.zero;
			mMisuzuEntity.EnableGroundControl();
			mFSM_AIBrain.enabled = true;
			mFSM.ChangeState<EnemyIdle>();

			mMisuzuEntity.ChangeState_GoToTargetBaseOnIndexOfAttackBy(false);

			mbMeteorAttack = false;
		}

		public void Meteor_AttackColliderOnCollision_Callback(CollisionResponse collisionResponse, Collider collider)
		{
			if(mbMeteorAttack)
			{
				// Colliders with no Team in their parents are ignored. A different team type marks
				// that the landing hit someone.
				Team lOtherTeam = collider.GetComponentInParent<Team>();
				Team lEnemyTeam = mMisuzuEntity.GetComponentInChildren<Team>();

				if(lOtherTeam == null)
				{
					return;
				}

				if(lOtherTeam.TeamType != lEnemyTeam.TeamType)
				{
					mbMeteor_HitSomeoneWhileLanding = true;
				}
			}
		}
	}
}
