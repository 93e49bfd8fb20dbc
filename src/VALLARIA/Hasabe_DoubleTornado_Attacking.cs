/*
 * Bounces the enemy between players in a configured number of arcs, then tells the main boss to
 * finish the double tornado. Each hop picks a target, aims at that player's predicted position and
 * clamps the spot to the level. It then flies there over a fixed duration with gravity off. No
 * progress is made while either attack animation is current on animator layer 1, so each hop waits
 * for its wind-up to end.
 */
using UnityEngine;
using DG.Tweening;

namespace VALLARIA
{
	public class Hasabe_DoubleTornado_Attacking : HasabeAndMamiState
	{
		protected override string EnterAnim
		{
			get { return( Enemy.ClassName + "DoubleTornadoAttacking" ); }
		}

		public override void OnEnter ()
		{
			base.OnEnter();

			Enemy.EntityPhysics.ApplyGravity = false;

			_timeDuration = Enemy._DoubleTornado_DurationOfEachBounceAttack;
			_Speed = 1f / _timeDuration;

			_BounceLeft = Enemy._DoubleTornado_BounceAmount;

			FindTarget();
			SetStartAndEndLocation();
		}

		Player _PlayerTarget;

		Vector3 _vec3_StartLocation;

		Vector3 _vec3_EndLocation;

		float _time;
		float _timeDuration;
		float _Speed;

		/// <summary>
		/// The initial 5 is replaced by the configured amount in OnEnter.
		/// </summary>
		int _BounceLeft = 5;


		public override void OnFixedUpdate ()
		{
			base.OnFixedUpdate();

			//handle anim stuff
			if(
				Enemy.Animator.GetCurrentAnimatorStateInfo(1).IsName("HasabeDoubleTornadoAttacking") == true
				||
				Enemy.Animator.GetCurrentAnimatorStateInfo(1).IsName("HasabeDoubleTornadoAttacking_first") == true
			)
				return;
			//end of handle anim stuff

			_time += Time.deltaTime * _Speed;

			Enemy.Rigidbody.MovePosition( GetPosition( _time, Enemy._DoubleTornado_AnimationCurve ) );

			if( _time >= 1f )
			{
				// With an amount of 3, hops run with 3, 2 and 1 left. The hop with 1 left aims at
				// the tornado transform, and reaching 0 calls DoDoubleTornado_Finish.
				_BounceLeft -- ;

				if( _BounceLeft > 0 )
				{
					FindTarget();
					SetStartAndEndLocation();

					// The restarted animation has a name the check above tests, so it holds the
					// next hop back until it ends.
					Enemy.PlayAnimation( "HasabeDoubleTornadoAttacking", 0f );
					Enemy.RefreshAnimator();
				}
				else
				{
					Enemy._theMainBossEntity.DoDoubleTornado_Finish();
				}
			}
		}

		void FindTarget()
		{
			// The first call picks a random alive player. Later calls switch to the other player,
			// and keep the current one when GetOtherPlayer returns null.
			if( _PlayerTarget == null )
			{
				_PlayerTarget = PlayerManager.Instance.GetRandomAlivePlayer();
				return;
			}

			Player p = PlayerManager.Instance.GetOtherPlayer( _PlayerTarget );

			if( p != null )
			{
				_PlayerTarget = p;
			}
		}

		public void SetStartAndEndLocation()
		{
			_vec3_StartLocation = Enemy.transform.position;
			_vec3_StartLocation.y = 0f;

			if( _PlayerTarget != null )
			{
				// The target is the predicted player position, with y zeroed so the arc height
				// comes only from the curve.
				_vec3_EndLocation = CombatEnitityMainManager.GetInstance( true ).PredictPosition( _PlayerTarget, 1.5f, 1.5f );
				_vec3_EndLocation.y = 0f;

				if( _BounceLeft == 1 )
				{
					// On the final hop the target is the tornado transform with x forced to 0.2.
					// Its y is not zeroed, but GetPosition overwrites y anyway.
					_vec3_EndLocation = Enemy._Transform_DoubleTornado.position;
					_vec3_EndLocation.x = 0.2f;
				}

				// Every target, the final one included, is passed through the level clamp with
				// these fixed bounds.
				_vec3_EndLocation = Helper_Level.ClampWithLevel( _vec3_EndLocation, new Vector2( -4.27f, -1.83f ), new Vector2( -4.3f, 4.59f ), new Vector2( -6.6f, 7f ) );
			}
			else
			{
				// Without a target the hop rises and falls in place.
				_vec3_EndLocation = _vec3_StartLocation;
			}

			// Resetting _time starts the new hop's progress at 0; both OnEnter and the bounce loop
			// rely on this.
			_time = 0f;
		}

		Vector3 GetPosition( float fPercentage, AnimationCurve curve )
		{
			Vector3 posReturn = Vector3.zero;
			float fProgress = fPercentage;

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

			// Same triangle fold as the jump states, but the peak uses the during-attack max
			// height.
			float fReportHeight = fHeight * Enemy._DoubleTornado_HeightMax_DuringAttack;
			posReturn.y = fReportHeight;

			return( posReturn );
		}
	}
}
