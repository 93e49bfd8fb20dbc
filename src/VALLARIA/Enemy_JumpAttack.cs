/*
 * Runs enemy jump and dive-kick attacks as air states built on EnemyAttack. With gravity scaling
 * on, the jump attack falls normally and waits for landing or its animation to end. With it off,
 * the enemy hangs with zero velocity until the layer 1 clip changes from the start move, then
 * launches once along a fixed or player-aimed velocity. The dive-kick loop and land states follow
 * the current move's first combo links. Each OnExit clears CanAirAttack, and the jump attack also
 * turns gravity back on and restores terminal velocity.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace VALLARIA
{
	
    public class EnemyJumpAttack : EnemyAttack
	{
		float _velocityX;
		/// <summary>
		/// Terminal velocity before entry; the dive overrides it and OnExit restores it.
		/// </summary>
		float _OldTerminalVelocity;

		string _StartMove = string.Empty;
		/// <summary>
		/// Dive velocity: the move's Velocity, replaced by an aimed one when zoning in finds a
		/// target.
		/// </summary>
		Vector3 vec3VelocityOverride = Vector3.zero;
		JumpMoveDescription _jumpMoveDescription;

		List< CombatEntity > searchPlayers = new List< CombatEntity >();

		/// <summary>
		/// Set once the dive launches, so the launch happens only once per entry.
		/// </summary>
		bool bDiveKicking = false;

		#region Zone in at player
		public override void OnEnter ()
		{
			base.OnEnter ();
			_OldTerminalVelocity = Enemy.EntityPhysics.TerminalVelocity;
			Enemy.AirAttack ();

			_jumpMoveDescription = Enemy.CurrentMove as JumpMoveDescription;

			Enemy.CanAirAttack = true;

			if ( _jumpMoveDescription != null )
			{
				if( _jumpMoveDescription.ForceTurnaround )
				{
					Enemy.Facing.SetFacingFromSign( -Enemy.Facing.FacingSign );
				}

				// Without gravity scaling the enemy hangs still: gravity is off and both the
				// velocity and the locked air-control velocity are zero until OnUpdate launches
				// the dive.
				if( !_jumpMoveDescription.ApplyGravityScale )
				{
					Enemy.EntityPhysics.ApplyGravity = false;

					vec3VelocityOverride = _jumpMoveDescription.Velocity;
					
					Enemy.EntityPhysics.Velocity = Vector3.zero;

					Enemy.GetAirControl ().SetLockedVelocity( Vector3.zero , true );
				}
			}

			// The start move name is compared with the playing clip to tell when layer 1 has moved
			// to another clip.
			_StartMove = Enemy.CurrentMove.MoveName;
			Enemy.Animator.SetBool ( "OnGround" , false );
			bDiveKicking = false;
		}

		public void CalculateAndZoneInAtPlayer()
		{
			// Candidates are non-Enemy-team entities strictly ahead on x in the facing direction,
			// and one is picked at random.
			if (_jumpMoveDescription && _jumpMoveDescription.ZoneInAtPlayers)
			{
				List< CombatEntity > _players = CombatEnitityMainManager.GetInstance(true).GetListOfCombatEntity_Excluding (TeamType.Enemy);
				int nDir = Enemy.Facing.FacingSign;

				searchPlayers.Clear ();

				for (int i = 0; i < _players.Count; ++i)
				{
					float diff = _players[ i ].transform.position.x - Enemy.transform.position.x;

					if (diff < 0.0f && nDir < 0)
					{
						searchPlayers.Add( _players[ i ] );
					}
					else if( diff > 0.0f && nDir > 0 )
					{
						searchPlayers.Add( _players[ i ] );
					}
				}
				
				if( searchPlayers.Count > 0 )
				{
					int nRand = UnityEngine.Random.Range( 0 , searchPlayers.Count );
					CombatEntity entityTarget = searchPlayers[ nRand ];

					Vector3 PlayerPosition = entityTarget.transform.position;
					// The aim uses the target's position with y set to 0. The direction is
					// normalized, made non-upward, scaled by ZoneInAtPlayerSpeed, and x is made
					// non-negative so facing sets its sign later. E.g. enemy (0,4,0), target
					// (3,0,0) and speed 10 give (6,-8,0); with no candidate the override stays as
					// it was.
					PlayerPosition.y = 0.0f;

					Vector3 vec3Directional = PlayerPosition - Enemy.transform.position;
					vec3Directional.Normalize ();

					if( vec3Directional.y > 0 )
					{
						vec3Directional.y = -vec3Directional.y;
					}

					vec3Directional *= _jumpMoveDescription.ZoneInAtPlayerSpeed;
					vec3Directional.x = Mathf.Abs( vec3Directional.x );

					vec3VelocityOverride = vec3Directional;
				}
			}
		}
		#endregion


		public override void OnUpdate ()
		{
			/* Custom Jumping Routines */
			if (_jumpMoveDescription && _jumpMoveDescription.ApplyGravityScale)
			{
				// Unless the move holds its last frame, the fall animation plays once the attack
				// animation ends.
				if (_jumpMoveDescription != null && !_jumpMoveDescription.HoldLastAttackFrame && Enemy.IsAnimFinished())
				{
					Enemy.PlayAnimation(Enemy.ClassName + "Fall", 0.0f);
				}

				if( Enemy.IsAnimFinished() && _jumpMoveDescription.ToFallStateAfterAnimation )
				{
					ChangeState<EnemyFall>();
				}

				// Gravity comes back once the hit pause is over.
				if (!Enemy.PauseOnHit.IsPaused && !Enemy.EntityPhysics.ApplyGravity)
				{
					Enemy.EntityPhysics.ApplyGravity = true;
				}


				if( _jumpMoveDescription.UseLandingAnimation )
				{
					if (Enemy.IsGrounded)
					{
						Enemy.Animator.SetBool( "OnGround" , true );
						Enemy.EntityPhysics.ApplyGravity = true;
					}

					if (Enemy.IsAnimFinished())
					{
						if ( Enemy.IsRecruitAssistEntity() )
						{
							Enemy.IsRecruitJumpInFinish = false;
							ChangeState< EnemyRecruit >( 999 );
						}
						else
						{
							if( Enemy.IsGrounded )
							{
								JumpFallUpdate( true );
							}
							else
							{
								ChangeState<EnemyFall>();
							}
						}
					}
				}
				else
				{
					JumpFallUpdate( true );
				}
			}
			else
			{
				AnimatorClipInfo[] currentClipInfo = Enemy.Animator.GetCurrentAnimatorClipInfo ( 1 );

				if ( !bDiveKicking && currentClipInfo.Length > 0 && ( currentClipInfo[ 0 ].clip.name != _StartMove ) )
				{
					CalculateAndZoneInAtPlayer();

					Enemy.EntityPhysics.Velocity = vec3VelocityOverride;

					Vector3 vec3Temp = vec3VelocityOverride;
					// The locked air-control velocity takes x times the facing sign. Terminal
					// velocity becomes the downward speed, so y -8 gives 8.
					vec3Temp.x *=  Enemy.Facing.FacingSign;

					Enemy.GetAirControl ().SetLockedVelocity( vec3Temp , true );

					Enemy.EntityPhysics.TerminalVelocity = -vec3Temp.y;
					bDiveKicking = true;
				}
				else
				{
					// On the first grounded frame OnGround is set and the update ends. Later
					// frames wait for the animation before the recruit, ground or fall handoff.
					if (Enemy.IsGrounded && !Enemy.Animator.GetBool ( "OnGround" ) )
					{
						Enemy.Animator.SetBool( "OnGround" , true );
						Enemy.EntityPhysics.ApplyGravity = true;
						return;
					}

					if (Enemy.Animator.GetBool( "OnGround" ) && Enemy.IsAnimFinished())
					{
						if ( Enemy.IsRecruitAssistEntity() )
						{
							Enemy.IsRecruitJumpInFinish = false;
							ChangeState< EnemyRecruit >( 999 );
						}
						else
						{
							if( Enemy.IsGrounded )
							{
								JumpFallUpdate( true );
							}
							else
							{
								ChangeState<EnemyFall>();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Empty, so the base attack's fixed-step logic does not run in this state.
		/// </summary>
		public override void OnFixedUpdate ()
		{
		}

		public override void OnExit ()
		{
			base.OnExit ();

			Enemy.EntityPhysics.ApplyGravity = true;
			Enemy.CanAirAttack = false;
			Enemy.EntityPhysics.TerminalVelocity = _OldTerminalVelocity;
		}
	}

	public class EnemyDiveKickAttack_Loop : EnemyAttack
	{
		float _velocityX;
		JumpMoveDescription _jumpMoveDescription;

		public override void OnEnter ()
		{
			base.OnEnter ();

			Enemy.AirAttack ();

			// Uses the current move's first combo link, so ComboList needs an entry leading to a
			// JumpMoveDescription.
			_jumpMoveDescription = Enemy.CurrentMove.ComboList [ 0 ].ToMove as JumpMoveDescription;
			Enemy.CanAirAttack = true;

			if( !_jumpMoveDescription.ApplyGravityScale )
			{
				Enemy.EntityPhysics.ApplyGravity = false;
				Enemy.EntityPhysics.Velocity = _jumpMoveDescription.Velocity;
			}

			Enemy.PlayAnimation(_jumpMoveDescription.MoveName, 0.0f);
			Input.LockStandardButtonPress = true;
		}

		public override void OnUpdate ()
		{
			// Moves to landing once vertical velocity is no longer downward; a move Velocity with
			// y >= 0 switches on the first update.
			if( Enemy.EntityPhysics.Velocity.y >=0.0f )
			{
				ChangeState<EnemyDiveKickAttack_Land>();
			}
		}
		
		/// <summary>
		/// Empty, so the base fixed step is skipped here too.
		/// </summary>
		public override void OnFixedUpdate ()
		{
		}

		public override void OnExit ()
		{
			base.OnExit ();

			Enemy.CanAirAttack = false;
		}
	}

	public class EnemyDiveKickAttack_Land : EnemyAttack
	{
		float _velocityX;
		JumpMoveDescription _jumpMoveDescription;

		public override void OnEnter ()
		{
			base.OnEnter ();

			// The landing move sits two combo links below the current move.
			_jumpMoveDescription = Enemy.CurrentMove.ComboList [ 0 ].ToMove.ComboList [ 0 ].ToMove as JumpMoveDescription;
			Enemy.EntityPhysics.ApplyGravity = true;
			Enemy.CanAirAttack = true;
			Input.LockStandardButtonPress = true;
		}
		
		public override void OnUpdate ()
		{
			if (Enemy.IsAnimFinished()) {
				ChangeState<EnemyIdle>();
			}
		}
		
		public override void OnFixedUpdate ()
		{
		}

		public override void OnExit ()
		{
			base.OnExit ();

			Enemy.CanAirAttack = false;
		}
	}
}
