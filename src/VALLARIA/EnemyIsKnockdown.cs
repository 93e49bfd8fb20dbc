/*
 * Defines the enemy states that carry a hit through to recovery: knockdown and its bounce,
 * blownback, hits while down, lying, the defeated blink-out, getting up, blocking, and climbing to
 * a surface top. Each state sets flags and physics in OnEnter and polls animation end, timers or
 * input. It then switches with ChangeState, and OnExit undoes its settings. Knockdown bounces into
 * lie and blownback goes straight to lie; lie leads to getup, and getup leads to the ground state.
 * The ground-hit counter persists only while the enemy goes from groundhit into lie or another
 * groundhit.
 */
using System;

using UnityEngine;

namespace VALLARIA
{
	
    public class EnemyKnockdown : EnemyGetHit
	{
		/// <summary>
		/// Gravity scale before entry. It is restored on exit and doubled for the fall.
		/// </summary>
		float _oldGravityScale;

		public override void OnEnter ()
		{
			base.OnEnter ();

			_oldGravityScale = Enemy.EntityPhysics.GravityScale;
			// Uses the reaction's gravity scale for the launch and clears IsGrounded before the
			// landing check below runs.
			Enemy.EntityPhysics.GravityScale = Enemy.VictimReaction.GravityScale ();
			Enemy.IsGrounded = false;

			Enemy.Puppet.Break( false );
			Enemy.InKnockdown = true;
			Input.LockStandardButtonPress = true;
		}
		
		public override void OnFixedUpdate ()
		{
			Enemy.CheckForWallBounce();

			// Restores ordinary downward gravity whenever gravity is off, has a non-positive scale
			// or does not point down, so the knockdown can still end in a landing.
			if( Enemy.EntityPhysics.GravityScale <= 0.0f ||
				!Enemy.EntityPhysics.ApplyGravity ||
				Enemy.EntityPhysics.Gravity.y >= 0.0f )
			{
				// Just in case something is messed up
				// Something became really slow when entering knockdown
				Enemy.EntityPhysics.ApplyGravity = true;
				Enemy.EntityPhysics.GravityScale = 1.0f;
				Enemy.EntityPhysics.Gravity = new Vector3( 0.0f , -9.8f , 0.0f );
			}

			Enemy.Facing.CheckForSignCorrection();

			if (Enemy.EntityPhysics.Velocity.y <= 0.0f)
			{
				// Once falling and airborne, the scale becomes twice the saved one (e.g. 1 becomes
				// 2) if it differs from the saved scale. A reaction scale equal to the original
				// keeps the original for the fall.
				if( !Enemy.IsGrounded && Math.Abs( Enemy.EntityPhysics.GravityScale - _oldGravityScale ) > float.Epsilon )
				{
					Enemy.EntityPhysics.GravityScale = _oldGravityScale * 2.0f;
				}
				else if( Enemy.IsGrounded )
				{
					if( Enemy.EntityPhysics.Velocity.y <= 0.0f )
					{
						// A grounded, non-rising enemy moves on to the bounce.
						ChangeState< EnemyKnockdownBounce >();
					}
				}
			}
		}
		
		public override void OnExit ()
		{
			base.OnExit ();
			Enemy.EntityPhysics.GravityScale = _oldGravityScale;
			Enemy.InKnockdown = false;
		}
    }
	
    public class EnemyKnockdownBounce : EnemyStates
	{
		protected override string EnterAnim { get { return Enemy.ClassName + "BlownbackBounce"; } }

		public override void OnEnter ()
		{
			base.OnEnter ();

			Enemy.ResetDebugText();

			Input.LockStandardButtonPress = true;
			
			// Bosses and sub-bosses skip GetUpIfLieDown here.
			if( !( Enemy is BossBaseEntity ) &&
				!( Enemy is SubBossBaseEntity ) )
			{
				Enemy.GetUpIfLieDown( true );
			}

			// The numbered SetDebugText calls record how far OnEnter and OnFixedUpdate have run.
			Enemy.SetDebugText( 0 , true );
			
			// The screen shake plays only once, because the flag is cleared after use.
			if( Enemy._ScreenShakeOnBlownbackBounce )
			{
				Enemy._ANIMATION_Screenshake_Default();
				Enemy._ScreenShakeOnBlownbackBounce = false;
			}

			Enemy.SetDebugText( 1 , true );
		}
		
		// UPDATE is not guaranteed to be the same every time for Unity
		// Use FixedUpdate for logic updates
		public override void OnFixedUpdate ()
		{
			Enemy.SetDebugText( 2 , true );

			if (!Enemy.IsAnimFinished())
			{
				return;
			}

			Enemy.SetDebugText( 3 , true );

			// Once the bounce animation ends, the enemy always lies down.
			Enemy.ChangeToLieState();

			Enemy.SetDebugText( 4 , true );
		}
    }

    public class EnemyBlownback : EnemyGetHit
	{
		public override void OnEnter ()
		{
			base.OnEnter ();

			Enemy.Puppet.Break( false );
			Input.LockStandardButtonPress = true;

			#region Add Rumble
			// add rumble
			RumblePlayerController( Singleton<RumbleDefs>.instance.EnemyBlownback );
			#endregion
		}
		
		/// <summary>
		/// This replaces the base fixed step, so blownback never takes the fall or retaliation
		/// paths. It checks wall bounces every step and lies down when the animation ends.
		/// </summary>
		public override void OnFixedUpdate ()
		{
			Enemy.CheckForWallBounce();

			if (!Enemy.IsAnimFinished())
			{
				return;
			}

			Enemy.ChangeToLieState();
		}
    }
	
    public class EnemyGroundhit : EnemyGetHit
	{
		bool[] debugTest = new bool[10];

		public override void OnEnter ()
		{
			// Debug text is cleared before the base entry so the checkpoints below start from a
			// clean set.
			Enemy.ResetDebugText();

			base.OnEnter ();

			Enemy.SetDebugText( 0 , true );

			Enemy.SetIsLying( true );

			Enemy.SetDebugText( 1 , true );

			// Counts this hit on the shared tracker, which decides below whether the enemy gets
			// up.
			Enemy.GroundReactionTracker.Hit ();

			Input.LockStandardButtonPress = true;

			Enemy.SetDebugText( 2 , true );
		}
		
		public override void OnFixedUpdate ()
		{
			Enemy.SetDebugText( 3 , true );

			if (!Enemy.IsAnimFinished())
			{
				return;
			}

			Enemy.SetDebugText( 4 , true );

			// The enemy gets up only when the tracker allows it and it cannot die; otherwise it
			// lies again. _Debug_DoNotGetUp leaves it in this state.
			if( Enemy.GroundReactionTracker.IsReadyToGetup() && !Enemy.CanDie() )
			{
				Enemy.SetDebugText( 5 , true );

				if ( Enemy._Debug_DoNotGetUp )
				{
					return; // Normal LieDown
				}

				Enemy.SetDebugText( 6 , true );

				ChangeState< EnemyGetup >();

				Enemy.SetDebugText( 7 , true );
			}
			else
			{
				Enemy.SetDebugText( 8 , true );

				Enemy.ChangeToLieState();

				Enemy.SetDebugText( 9 , true );
			}
		}

		public override void OnExit ()
		{
			base.OnExit ();

			Enemy.SetIsLying( false );

			// The count carries over only into EnemyLie or another EnemyGroundhit, so consecutive
			// ground hits add up. Any other next state resets it.
			if ( !Enemy.Fsm.IsNextState< EnemyLie >() &&
				!Enemy.Fsm.IsNextState< EnemyGroundhit >() )
			{
				Enemy.GroundReactionTracker.ResetCount ();
			}

			Enemy.ResetDebugText();
		}
    }
	
    public class EnemyLie : EnemyStates
	{
		bool bActive;
		float _lieTimer;
		bool _DebugIsNormalEnemy;
		float _Debug_LieTimer;
		float _Debug_LieTimerUpCounter = 1.25f;

		protected override string EnterAnim { get { return Enemy.ClassName + "LieGround"; } }

		public override void OnEnter ()
		{
			base.OnEnter ();
			// The weapon body controller is on only while lying, and OnExit turns it off.
			Enemy.EnableWeaponEnemybodyController( true );

			_lieTimer = Enemy._LieDownTime;

			Enemy.SetIsLying( true );
			bActive = true;

			// Bosses and sub-bosses count _LieDownTime down. Other enemies count up to a fixed
			// 1.25 seconds and are sent to GetUpIfLieDown(false) on entry.
			if ( Enemy is BossBaseEntity || Enemy is SubBossBaseEntity )
			{
				_DebugIsNormalEnemy = false;
			}
			else
			{
				_DebugIsNormalEnemy = true;
				Enemy.GetUpIfLieDown( false );
			}

			_Debug_LieTimer = 0.0f;
			Input.LockStandardButtonPress = true;
		}

		public override void OnFixedUpdate ()
		{
			// With this flag set, the enemy stays down with no time limit.
			if ( Enemy._Debug_DoNotGetUp )
			{
				return;
			}

			if ( _DebugIsNormalEnemy )
			{
				//	custom lie down timer
				_Debug_LieTimer += Time.fixedDeltaTime;

				if ( _Debug_LieTimer >= _Debug_LieTimerUpCounter )
				{
					ChangeState< EnemyGetup >();  // Normal LieDown
				}

				return;
			}

			//	bosses use this normal LieDown timer
			_lieTimer -= Time.fixedDeltaTime;
			
			if (_lieTimer <= 0)
			{
				ChangeState< EnemyGetup >();  // Normal LieDown
			}
		}

		public override void OnExit ()
		{
			base.OnExit ();

			Enemy.SetIsLying(false);
			Enemy.EnableWeaponEnemybodyController(false);
		}
	}
	
    public class EnemyLie_DeadBlinkOut : EnemyStates
	{
		bool bActive;
		float _blinkRateConter = 1.0f;
		int nBlinkOffCount = 3;

		protected override string EnterAnim { get { return Enemy.ClassName + "LieGround"; } }

		public override void OnEnter ()
		{
			base.OnEnter ();

			_blinkRateConter = Enemy._DefeatedBlinkRate;
			// Both blink fields are overwritten from the enemy on entry.
			nBlinkOffCount = Enemy._DeafeatedBlinkCount;
			Enemy.SpawnItems ();
			
			Enemy.ShowExpEarn();
			bActive = true;

			Enemy.EnableWeaponEnemybodyController(false);
		}
		
		public override void OnFixedUpdate ()
		{
			base.OnFixedUpdate ();
			
			_blinkRateConter -= Time.fixedDeltaTime;
			
			// When a blink period ends, every sprite's alpha toggles between 1 and 0; only an
			// alpha of exactly 1 counts as visible. The period is added back, so any overshoot
			// carries into the next one.
			if (_blinkRateConter <= 0)
			{
				for ( int i = 0 ; i < Enemy.mSprites.Length ; ++i )
				{
					if( Enemy.mSprites[ i ].color.a == 1f )
					{
						Enemy.mSprites[ i ].color.a = 0;
						
						// The count drops per sprite hidden, not per blink. With 2 sprites and a
						// count of 3, the first pass leaves 1 and the second shows them again. The
						// third reaches -1 and deletes the enemy, and bActive stops a second
						// deletion in the same pass.
						nBlinkOffCount --;

						if ( nBlinkOffCount <= 0 && bActive )
						{
							bActive = false;
							Enemy.DeleteThisPlayer( true );
						}
					}
					else
					{
						Enemy.mSprites[ i ].color.a = 1;
					}
				}
				
				_blinkRateConter += Enemy._DefeatedBlinkRate;
			}
		}
	}

    public class EnemyAsWeapon : EnemyStates
	{
		protected override string EnterAnim { get { return Enemy.ClassName + "Idle"; } }
	}

    public class EnemyGetup : EnemyStates
	{
		protected override string EnterAnim { get { return Enemy.ClassName + "Getup"; } }

		public override void OnEnter ()
		{
			base.OnEnter ();

			Input.LockStandardButtonPress = true;

			// Rolls 0 to 100 against PercentageOfGetupAttack, so 30 gives roughly a 30% chance of
			// enabling the getup attack. OnExit clears the flag again.
			float fRand = UnityEngine.Random.RandomRange( 0.0f , 100.0f );

			if ( fRand < Enemy._AISetting.PercentageOfGetupAttack )
			{
				Enemy._CanDoGetupAttack = true;
			}
			else
			{
				Enemy._CanDoGetupAttack = false;
			}

			Enemy.VictimReaction.ClearHitID ();
		}
		
		public override void OnFixedUpdate ()
		{
			if( !Enemy.IsAnimFinished() )
				return;
			
			// Recruited assist enemies jump off screen. Others go to groggy on a forced stun, to
			// begging or groggy on a pending stun, or otherwise to their ground state.
			if ( !Enemy.IsRecruitAssistEntity() )
			{
				if( Enemy.Stun._ForceStun )
				{
					ChangeState< EnemyGroggy >();
					Enemy.EnterGroggy();
				}
				else if( Enemy.Stun.StunPending )
				{
					if( CanGoToBeggingState() )
					{
						ChangeState< EnemyBegging >();
						Enemy.EnterBegging();
					}
					else
					{
						ChangeState< EnemyGroggy >();
						Enemy.EnterGroggy();
					}
				}
				else
				{
					SetOnGroundNextState();
					Enemy.FinishGetup();
				}
			}
			else
			{
				ChangeState< EnemyRecruitJumpOffScreen >();
			}
		}

		public override void OnExit ()
		{
			base.OnExit ();

			// Leaving getup re-enables weapon use and wall bounce and clears the domino and
			// getup-attack flags, whatever the next state is.
			Enemy.CanBeUseAsWeapon = true;
			Enemy._CanWallBounce = true;
			Enemy._HasBeenHitByKnockDownDomino = false;

			Enemy._CanDoGetupAttack = false;
		}
	}

    public class EnemyBlockedHit : EnemyStates
	{
		protected override string EnterAnim { get { return Enemy.ClassName + "BlockedHit"; } }

		public override void OnEnter ()
		{
			base.OnEnter ();
			Enemy.IsBlocking = true;
		}
		
		public override void OnFixedUpdate ()
		{
			base.OnFixedUpdate ();
			
			if( !Enemy.IsAnimFinished() )
				return;
			
			// After the animation, a pending block retaliation attacks with the anti-infinite move
			// if one exists, otherwise idles. Without it, held block input returns to EnemyBlock
			// and anything else idles.
			if ( Enemy.antiInfinite._BlockRetaliate )
			{
				int nSabukoForm = 0;

				if (Enemy is SabukoEntity)
				{
					SabukoEntity sabuko = Enemy as SabukoEntity;
					nSabukoForm = ( int ) sabuko._currentForm;
				}

				MoveDescription retailData = Enemy._AISetting.GetRetaliate_AntiInfinite ( nSabukoForm );

				if( retailData != null )
				{
					Enemy.CurrentMove = retailData;
					ChangeState< EnemyAttack >( 999 );
				}
				else
				{
					ChangeState< EnemyIdle >();
				}
			}
			else if( Input.Block )
			{
				ChangeState< EnemyBlock >();
			}
			else
			{
				ChangeState< EnemyIdle >();
			}
		}

		public override void OnExit ()
		{
			base.OnExit ();

			Enemy.antiInfinite.Reset();
			Enemy.IsBlocking = false;

			// if we're leaving this state to start an attack move, set the retaliation to false
			// so we know that we've already gone through the blocked hit retaliate once
			if ( Enemy.Fsm.IsNextState< EnemyAttack >() )
			{
				Enemy.antiInfinite.TurnOffBlockRetaliation();
			}
		}
	}

    public class EnemyBlock : EnemyStates
	{
		protected override string EnterAnim { get { return Enemy.ClassName + "Block"; } }

		public override void OnEnter ()
		{
			base.OnEnter ();
			Enemy.IsBlocking = true;

			// Entering a held block clears the anti-infinite tracking.
			Enemy.antiInfinite.Reset();
		}
		
		public override void OnFixedUpdate ()
		{
			// Stays in the block while block input is held, then hands off to the ground state.
			if (Input.Block)
			{
				return;
			}
			
			SetOnGroundNextState();
		}

		public override void OnExit ()
		{
			base.OnExit ();
			Enemy.IsBlocking = false;
		}
	}
	
    public class EnemyClimb : EnemyStates
	{
		protected override string EnterAnim { get { return Enemy.ClassName + "Climb"; } }

		public override void OnEnter ()
		{
			base.OnEnter ();
			
			Enemy.Climb.Start();
			
			Enemy.EntityPhysics.ApplyGravity = false;
			// Gravity is off while climbing, and the enemy is snapped onto the climbable's z.
			Enemy.Rigidbody.position = new Vector3(Enemy.Rigidbody.position.x, Enemy.Rigidbody.position.y, Enemy.Climb.ClimablePos().Value.z);
			
			// enemy dropping item if climbing
			Enemy.DropPickupObject();
		}

		public override void OnUpdate ()
		{
			base.OnUpdate ();
			
			// A grounded enemy with VerticalDir -1 steps off into walking. A jump drops it with
			// FallNoClimb set.
			if (Enemy.IsGrounded && Enemy.CombatInput.VerticalDir == -1)
			{
				ChangeState< EnemyWalk >();
			}
			else if (Enemy.CombatInput.Jump)
			{
				Enemy.Climb.FallNoClimb = true;
				ChangeState< EnemyFall >();
			}
		}
		
		public override void OnFixedUpdate ()
		{
			base.OnFixedUpdate ();
			
			// Losing the surface drops the enemy. Reaching ClimableHeight after adding
			// ClimbTopOffset starts the climb-top; e.g. y 2.6 plus offset 0.5 against height 3
			// qualifies.
			if (!Enemy.Climb.TouchingClimbSurface)
			{
				Enemy.Climb.FallNoClimb = true;
				ChangeState< EnemyFall >();
			}
			else if (Enemy.transform.position.y + Enemy.Climb.ClimbTopOffset >= Enemy.Climb.ClimableHeight())
			{
				ChangeState< EnemyClimbTopUp >();
			}
		}

		public override void OnExit ()
		{
			base.OnExit ();
			
			Enemy.Climb.End();
			Enemy.SetFacingFromTarget();
			Enemy.ZNavLock.Disable();

			// A jump attack from the wall starts with zero velocity and no locked air-control
			// velocity.
			if ( Enemy.Fsm.IsNextState< EnemyJumpAttack >() )
			{
				Enemy.EntityPhysics.Velocity = Vector3.zero;
				Enemy.EntityPhysics.PredragVelocity = Vector3.zero;
				Enemy.ResetAirControlLockedVelocity();
			}
		}
	}
	
    public class EnemyClimbTopUp : EnemyStates
	{
		Vector3 _climablePos;
		float _climableHeight;
		bool _lockZPos;

		protected override string EnterAnim { get { return Enemy.ClassName + "ClimbTop"; } }

		public override void OnEnter ()
		{
			base.OnEnter ();
			
			Enemy.EntityPhysics.ApplyGravity = false;
			Enemy.EntityPhysics.Velocity = Vector3.zero;
			_climablePos = Enemy.Climb.ClimablePos().Value;
			_climableHeight = Enemy.Climb.ClimableHeight();
			_lockZPos = Enemy.Climb.CurrentClimable.LockZPos;
			
			// Places the enemy 0.05 above the top and 0.2 past the climbable's z. The same spot is
			// set on the rigidbody again when the animation ends.
			Enemy.transform.position = new Vector3( Enemy.Rigidbody.position.x , _climableHeight + 0.05f , _climablePos.z + 0.2f );
			Enemy.DisableAirControl();
			
			// enemy dropping item if pickup-able
			Enemy.DropPickupObject();
			Enemy.ZNavLock.Disable();

			Input.LockStandardButtonPress = true;
		}

		public override void OnFixedUpdate ()
		{
			base.OnFixedUpdate ();
			
			if (Enemy.IsAnimFinished())
			{
				Enemy.Rigidbody.position = new Vector3( Enemy.Rigidbody.position.x , _climableHeight + 0.05f , _climablePos.z + 0.2f );
				Enemy.EntityPhysics.Velocity = Vector3.zero;
				ChangeState< EnemyIdle >();
			}
		}

		public override void OnExit ()
		{
			base.OnExit ();
			
			Enemy.mNavMeshAgent.ResetPath();
			// The z lock is re-enabled at the final z only if the climbable asks for it.
			if (_lockZPos)
			{
				Enemy.ZNavLock.Enable(Enemy.Rigidbody.position.z);
			}
			
			Enemy.Climb.ResetClimbCount ();
		}
    }
}
