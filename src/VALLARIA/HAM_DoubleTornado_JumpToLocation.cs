/*
 * Carries the enemy in an arc from its current position to its double-tornado transform over the
 * start duration, with gravity off while the state runs. x and z lerp with progress. Height
 * follows the animation curve, sampled up to the midpoint and back down, scaled by the tornado max
 * height. When progress reaches 1 the main boss is told to start the joint tornado.
 */
using UnityEngine;
using DG.Tweening;

namespace VALLARIA
{ 
	public class HAM_DoubleTornado_JumpToLocation : HasabeAndMamiState
	{
		protected override string EnterAnim
		{
			get { return( Enemy.ClassName + "Twirl" ); }
		}

		Vector3 _vec3_StartLocation;

		Vector3 _vec3_EndLocation;

		float _time;
		float _timeDuration;
		float _Speed;
		public override void OnEnter ()
		{
			base.OnEnter();

			_vec3_StartLocation = Enemy.transform.position;

			_vec3_EndLocation = Enemy._Transform_DoubleTornado.position;

			_time = 0f;

			_timeDuration = Enemy._DoubleTornado_DurationOfStart;
			_Speed = 1f/ _timeDuration;

			Enemy.EntityPhysics.ApplyGravity = false;
		}

		public override void OnExit ()
		{
			base.OnExit();

			Enemy.EntityPhysics.ApplyGravity = true;
		}

		public override void OnFixedUpdate ()
		{
			base.OnFixedUpdate ();

			_time += Time.deltaTime * _Speed;

			Enemy.transform.position = GetPosition( _time, Enemy._DoubleTornado_AnimationCurve );

			if( _time >= 1f )
			{
				Enemy._theMainBossEntity.DoDoubleTornado_BothTogetherStart();
			}
		}

		Vector3 GetPosition( float fPercentage, AnimationCurve curve )
		{
			Vector3 posReturn = Vector3.zero;
			float fProgress = fPercentage;

			// Folds progress into a triangle: 0.25 maps to 0.5, 0.5 to 1, 0.75 to 0.5 and 1 to 0,
			// so the curve is sampled upward and then mirrored back.
			if( fProgress > 0.5f )
			{
				fProgress -= 0.5f;
				fProgress = 0.5f - fProgress;
				fProgress *= 2f;
			}
			else
			{
				fProgress *= 2f;
			}

			float fHeight = curve.Evaluate( fProgress );
			posReturn = Vector3.Lerp( _vec3_StartLocation, _vec3_EndLocation, fPercentage );

			float fReportHeight = fHeight * Enemy._DoubleTornado_HeightMax;
			// The end point's own y is discarded. At progress 1 the height is curve(0) times the
			// max height.
			posReturn.y = fReportHeight;

			return( posReturn );
		}

	}
}
