/*
 * Moves Abobo along a scripted arc from where it stands to the closest debris location. Gravity is
 * turned off and velocity is zeroed. Progress runs from 0 to 1 over
 * _SuperJumpToRock_DurationToRock seconds: the horizontal position is a straight lerp, and the
 * height is the curve value, mirrored about the midpoint, times _MaxY. If there is no location,
 * the first fixed step goes to idle. AboboSuperJumpLocation starts a jump while Abobo's collider
 * stays in its trigger, and BigRockWatcher is a shared object list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VALLARIA
{
	public class Abobo_SuperJumpToRock : AboboState
	{
		protected override string EnterAnim { get { return "AboboSuperJumpToRock"; } }

		float _CurrentTime;
		float _Speed;
		float _Duration;
		float _MaxY;
		AnimationCurve _AnimationCurve;
		Vector3 _vec3StartPos;
		Vector3 _vec3EndPos;

		Transform _TransformLocationEnd;

		bool bFirstUpdate = false;
		bool bDoUpdate = true;

		public override void OnEnter()
		{
			base.OnEnter();
			_CurrentTime = 0;
			_Duration = Enemy._SuperJumpToRock_DurationToRock;
			// Progress per second. For example, a duration of 0.5 gives a speed of 2, so progress
			// reaches 1 after 0.5 s.
			_Speed = 1.0f / _Duration;
			_MaxY = Enemy._SuperJumpToRock_MaxY;
			_AnimationCurve = Enemy._SuperJumpToRock_CurveY;

			_vec3StartPos = Enemy.transform.position;
			// Can be null. OnFixedUpdate checks this on its first step and goes to idle instead of
			// moving.
			_TransformLocationEnd = Enemy.m_DebrisController.GetClosestLocation(_vec3StartPos);
			
			if (_TransformLocationEnd != null)
			{
				_vec3EndPos = Enemy.m_DebrisController.GetClosestLocation(_vec3StartPos).position;
				SetFacing();
			}

			bFirstUpdate = false;
			bDoUpdate = true;

			// Gravity is off so that only the scripted arc moves the entity. OnExit turns it back
			// on.
			Enemy.EntityPhysics.ApplyGravity = false;
			Enemy.EntityPhysics.Velocity = Vector3.zero;
		}

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();

			if (!bDoUpdate)
			{
				ChangeState<EnemyIdle>();
			}

			if (!bFirstUpdate)
			{
				bFirstUpdate = true;

				if (_TransformLocationEnd == null)
				{
					bDoUpdate = false;
					ChangeState<EnemyIdle>();
					return;
				}
			}

			_CurrentTime += Time.fixedDeltaTime * _Speed;
			Enemy.transform.position = GetPosition(_CurrentTime, _AnimationCurve);
			SetFacing();

			if( _CurrentTime >= 1.0f)
			{
				ChangeState<EnemyIdle>(999);
			}
		}

		public override void OnExit()
		{
			base.OnExit();
			Enemy.EntityPhysics.ApplyGravity = true;
		}



		/// <summary>
		/// The curve input rises from 0 to 1 over the first half of progress and falls back over
		/// the second. For example, progress 0.25 and 0.75 both give 0.5. The lerped y is then
		/// replaced by curveY * _MaxY, so the height is absolute and is not added to the start or
		/// end height.
		/// </summary>
		Vector3 GetPosition(float fPercentage, AnimationCurve curve)
		{
			Vector3 vec3 = Vector3.zero;

			float timeFraction = fPercentage;

			if (timeFraction > 0.5f)
			{
				timeFraction -= 0.5f;
				timeFraction = 0.5f - timeFraction;
				timeFraction *= 2;
			}
			else
				timeFraction *= 2;


			float curveY = curve.Evaluate(timeFraction);

			//Calculate horizontal pos
			vec3 = Vector3.Lerp(_vec3StartPos, _vec3EndPos, fPercentage);


			float vY = curveY * _MaxY;
			vec3.y = vY;

			return vec3;
		}

		void SetFacing()
		{
			// Faces toward the end point's x. When start and end share the same x, the facing is
			// left unchanged.
			float fDifference = _vec3EndPos.x - _vec3StartPos.x;
			if( fDifference < 0)
				Enemy.Facing.SetFacingFromSign(-1);
			else if (fDifference > 0)
				Enemy.Facing.SetFacingFromSign(1);
		}

	}

	public class AboboSuperJumpLocation : MonoBehaviour
	{
		public int mDirection = 0;
		public int mPerformWhenFacing = 0;
		public AboboEntity mAboboEntity;
		public Collider mAboboCollider;

		/// <summary>
		/// Runs on every physics step while Abobo's own collider stays inside the trigger and its
		/// facing sign equals mPerformWhenFacing. Both mAboboEntity and mAboboCollider must be
		/// assigned.
		/// </summary>
		void OnTriggerStay(Collider other)
		{
			if(other == mAboboCollider && 
				mPerformWhenFacing == mAboboEntity.Facing.FacingSign)
			{
				mAboboEntity.Attempt_SuperJump(mDirection);
			}
		}

		void Start()
		{

		}

		void Update()
		{

		}
	}


	/// <summary>
	/// Shared list that other code adds to and removes from. It allows duplicates, Remove on a
	/// missing item does nothing, and GetList returns the live list rather than a copy.
	/// </summary>
	public class BigRockWatcher : Singleton<BigRockWatcher>
	{
		List<UnityEngine.Object> lstObject = new List<UnityEngine.Object>();


		public void AddObject(UnityEngine.Object inObject)
		{
			lstObject.Add(inObject);
		}

		public void RemoveObject(UnityEngine.Object inObject)
		{
			lstObject.Remove(inObject);
		}

		public int GetTotalObjectCount()
		{
			return lstObject.Count;
		}

		public List<UnityEngine.Object> GetList()
		{
			return lstObject;
		}



		// Use this for initialization
		void Start ()
	{

	}
	
	// Update is called once per frame
		void Update()
	{
		
	}
}
}
