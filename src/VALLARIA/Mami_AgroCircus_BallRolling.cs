/*
 * Rolls the enemy around the main boss's spline for a configured number of laps, with gravity off
 * and a looping sound that plays between entry and exit. Speed builds from rest to a capped value.
 * Spline progress stays in 0..1, is copied to the enemy each step and wraps at the end of a lap.
 * When the last lap ends it asks the main boss to finish and stops moving.
 */
using UnityEngine;
using DG.Tweening;

namespace VALLARIA
{ 
	public class Mami_AgroCircus_BallRolling : HasabeAndMamiState
	{
		protected override string EnterAnim
		{
			get { return( Enemy.ClassName + "_AgroCircus_BallRolling" ); }
		}

		float fCurrentSpeed;
		float fMaxSpeed = 0.1f;
		float fAcceleration = 1f; 

		float fTime = 0f;

		QuadraticSpline _SplineToUse;

		int timeLoop = 5;

		public override void OnEnter ()
		{
			base.OnEnter();

			Enemy.EntityPhysics.ApplyGravity = false;

			Vector3 pos = Enemy.transform.position;
			pos.y = 0.00268507f;
			Enemy.transform.position = pos;

			timeLoop = Enemy._AgroCircus_LoopAmount;
			_SplineToUse = Enemy._theMainBossEntity._AgroCircus_Spline;

			Enemy._AgroCircus_CurrentTime = fTime = 0f;
			bRunning = true;

			fMaxSpeed = Enemy._theMainBossEntity._AgroCircus_Speed;
			fCurrentSpeed = 0f;
			fAcceleration = Enemy._theMainBossEntity._AgroCircus_Acceleration;
		
			Enemy.Mami_AgroCircus_StartLoop_sfx();
		}

		bool bRunning = true;

		public override void OnFixedUpdate ()
		{
			base.OnFixedUpdate ();

			if( bRunning == false )
				return;
			
			// Speed grows by the acceleration per second until it hits the cap. With acceleration
			// 0.2 and a max of 0.1, the cap is reached after 0.5 seconds.
			fCurrentSpeed += Time.fixedDeltaTime * fAcceleration;

			if( fCurrentSpeed > fMaxSpeed )
			{
				fCurrentSpeed = fMaxSpeed;
			}

			// Progress is measured in laps, so at a speed of 0.1 one lap takes 10 seconds.
			fTime += Time.fixedDeltaTime * fCurrentSpeed;
			Enemy._AgroCircus_CurrentTime = fTime;

			if( fTime >= 1f )
			{
				// Subtracting 1 instead of zeroing keeps the overshoot, so 1.02 becomes 0.02.
				fTime --;
				Enemy._AgroCircus_CurrentTime = fTime;

				timeLoop --;
			

				if( timeLoop <= 0 )
				{
					Enemy._theMainBossEntity.DoAgroCircus_Finish();
					// bRunning blocks further steps after the finish request; OnEnter sets it back
					// to true.
					bRunning = false;
					return;
				}
			}

			Vector3 pos = _SplineToUse.Evaluate( fTime );

			int n = 0;

			// Facing follows the direction of travel along x; no change in x counts as +1.
			if( pos.x < Enemy.transform.position.x )
			{
				n = -1;
			}
			else
			{
				n = 1;
			}

			Enemy.Facing.SetFacingFromSign( n );
			Enemy.transform.position =  pos;
		}

		public override void OnExit ()
		{
			base.OnExit();

			Enemy.Mami_AgroCircus_StopLoop_sfx();
		}
	}
}
