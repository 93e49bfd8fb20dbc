/*
 * Runs an enemy's hit-reaction state. On entry it picks the reaction animation, turns and pushes
 * the enemy relative to an attacking Player, and swaps in the reaction's horizontal drag. It may
 * also make the enemy unhittable while an anti-infinite retaliation move is ready. Each fixed step
 * waits for the animation to end, then sends the enemy to lying, falling or its ground state, and
 * can turn a pending walk or idle into the retaliation attack. OnExit puts back the saved drag and
 * unhittable flag, so every entry must be paired with an exit.
 */
using System;

using UnityEngine;

namespace VALLARIA
{
	
    public class EnemyGetHit : EnemyStates
	{
		const float _xPushMultiplier = 10.0f;
		const float _xPushRange = 1.0f;
		const float _zPushMultiplier = 50.0f;

		ReactionType _reactionType;
		ReactionDescription _reactionDescription;
		/// <summary>
		/// Drag in force before entry; OnExit restores it.
		/// </summary>
		float _oldHorizontalDrag;

		GroundData _groundData;

		/// <summary>
		/// Subclasses override these switches to skip the x alignment, the impulse or the z push
		/// done in OnEnter.
		/// </summary>
		protected virtual bool AlignHorizontal { get { return true; } }
		protected virtual bool AlignDepthical { get { return true; } }
		protected virtual bool VictimReactionApplyImpulse { get { return true; } }

		/// <summary>
		/// Set when OnEnter forced _CanNotGetHit on; the second field keeps the earlier value for
		/// OnExit.
		/// </summary>
		bool bRetaliate;
		bool bCannotGetHitRetaliateLastSetting;

		public override void OnEnter ()
		{
			Enemy.CurrentMove = null;
			
			_reactionType = Enemy.VictimReaction.GetReactionType (false);
			_reactionDescription = Enemy.GetReactionDescription (_reactionType);
			
			if (Enemy == null || _reactionDescription == null || _reactionDescription.Animation == null) {
				Debug.LogWarning ("Missing Enemy,reactionDescription, or animation. possible that this is a NPC which doesn't use it");
			} else {
				Enemy.PlayAnimation (_reactionDescription.Animation.name, 0.0f);
			}

			if ( Enemy.VictimReaction.ForcedFacing() )
			{
				Enemy.VictimReaction.FaceAttacker( Enemy.VictimReaction.FlippedForcedFacing() );
			}

			if (AlignHorizontal) {
				AlignWithPlayerHorizontally ();
			}

			// The impulse is skipped when the reaction says the victim moves with the attacker.
			if (VictimReactionApplyImpulse && !Enemy.VictimReaction.ShouldMoveWithAttacker()) {
				Enemy.VictimReaction.ApplyImpulse ();
			}

			if (AlignDepthical) {
				PushBehindPlayer ();
			}

			_oldHorizontalDrag = Enemy.EntityPhysics.HorizontalDrag;
			// A reaction drag of -1 means no override and keeps the current drag; any other value,
			// e.g. 3, replaces it until exit.
			Enemy.EntityPhysics.HorizontalDrag = !Mathf.Approximately( Enemy.VictimReaction.HorizontalDrag(), -1.0f ) ? Enemy.VictimReaction.HorizontalDrag() : _oldHorizontalDrag;

			Enemy.EntityPhysics.ApplyGravity = true;
			Enemy.IsGettingHit = true;
			Enemy.PauseOnHit.UnPause ();
			Input.LockStandardButtonPress = true;

			// Clear animation for weapon here
			Enemy.SetAnimationForWeapon( string.Empty );
			Enemy.CanBeBeggingAt15PercentBelowHealth();

			//	anti infinite retaliation - no setting/MoveDescription = no retaliation
			if ( Enemy.CanRetaliate() && !( this is EnemyKnockdown ) && !( this is EnemyBlownback ) && !( this is EnemyGroundhit ) && !( this is EnemyHeldhit ) )
			{
				// Knockdown, blownback, groundhit and heldhit subclasses never retaliate. The
				// Sabuko form index is passed to the AI setting lookup, and it is 0 for every
				// other enemy.
				int nSabukoForm = 0;

				if (Enemy is SabukoEntity)
				{
					SabukoEntity sabuko = Enemy as SabukoEntity;
					nSabukoForm = ( int ) sabuko._currentForm;
				}

				MoveDescription retailData = Enemy._AISetting.GetRetaliate_AntiInfinite ( nSabukoForm );

				if( retailData != null )
				{
					bRetaliate = true;
					bCannotGetHitRetaliateLastSetting = Enemy._CanNotGetHit;

					// The enemy cannot be hit until OnExit while a retaliation move is ready.
					Enemy._CanNotGetHit = true;
				}
			}

			#region Add Rumble
			// add rumble
			RumblePlayerController( Singleton<RumbleDefs>.instance.EnemyGethit );
			#endregion
		}

		protected virtual void AlignWithPlayerHorizontally()
		{
			DamageInfo damageInfo = Enemy.VictimReaction.GetAttackDamageInfo ();
			// Only Player attackers are handled, and the push runs only within _xPushRange on x.
			if ( ! (damageInfo.Attacker is Player) )
			{
				return;
			}
			
			Player currentAttacker = (Player)damageInfo.Attacker;
			
			float differenceToCurrentAttacker = Mathf.Abs( Enemy.transform.position.x - currentAttacker.transform.position.x );
			
			if ( currentAttacker != null && differenceToCurrentAttacker < _xPushRange )
			{
				float desiredXPosition = currentAttacker.transform.position.x + _xPushRange * currentAttacker.Facing.FacingSign;
				// For attacker x 0 facing +1 and enemy x 0.4: the desired x is 1, and the velocity
				// is (1 - 0.6) * 10 = 4. An enemy at -0.5 gets (1 - 1.5) * 10 = -5.
				float desiredXPushVelocity = (_xPushRange - Mathf.Abs( desiredXPosition - Enemy.transform.position.x )) * _xPushMultiplier * currentAttacker.Facing.FacingSign;
				Enemy.EntityPhysics.SetVelocityX (desiredXPushVelocity);
				
				// The x speed cap is set to the push speed's magnitude.
				Enemy.EntityPhysics.MaxSpeedX = Mathf.Abs( desiredXPushVelocity );
			}
		}
		
		protected virtual void PushBehindPlayer()
		{
			DamageInfo damageInfo = Enemy.VictimReaction.GetAttackDamageInfo ();
			if ( ! (damageInfo.Attacker is Player) )
			{
				return;
			}
			
			Player currentAttacker = (Player)damageInfo.Attacker;
			
			if ( currentAttacker != null )
			{
				// Only an enemy at a smaller z than the attacker, with near-zero z velocity, is
				// pushed. Its velocity is the z gap times 50 (e.g. gap 0.1 gives 5), and MaxSpeedZ
				// matches that.
				if( Enemy.transform.position.z < currentAttacker.transform.position.z )
				{
					if( Math.Abs( Enemy.EntityPhysics.Velocity.z ) < 0.01f ) 
					{
						float sign = currentAttacker.transform.position.z - Enemy.transform.position.z;
						Enemy.EntityPhysics.SetVelocityZ( sign * _zPushMultiplier );
						Enemy.EntityPhysics.MaxSpeedZ = Mathf.Abs( Enemy.EntityPhysics.Velocity.z );
					}
				}
			}
		}
		
		public override void OnFixedUpdate ()
		{
			// Nothing changes until the reaction animation ends. Then Slammed goes to lying, an
			// airborne enemy to EnemyFall, and a grounded one to its ground state.
			if( Enemy.IsAnimFinished() )
			{
				if ( _reactionType == ReactionType.Slammed )
				{
					Enemy.ChangeToLieState();
				}
				else if ( ! Enemy.IsGrounded )
				{
					ChangeState< EnemyFall >();
				}
				else
				{
					SetOnGroundNextState();

					//test for retaliate
					if ( Enemy.CanRetaliate() && !( this is EnemyKnockdown ) && !( this is EnemyBlownback ) && !( this is EnemyGroundhit ) && !( this is EnemyHeldhit ) )
					{
						// Retaliation only replaces a walk or idle next state that
						// SetOnGroundNextState has just queued.
						if ( Enemy.Fsm.IsNextState< EnemyWalk >() || Enemy.Fsm.IsNextState< EnemyIdle >() ) 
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
						}
					}
					
				}
			}
		}
		
		public override void OnExit ()
		{
			base.OnExit ();
			Enemy.EntityPhysics.HorizontalDrag = _oldHorizontalDrag;
			Enemy.IsGettingHit = false;

			// The flag is restored only if OnEnter changed it, so a value set elsewhere is not
			// overwritten.
			if( bRetaliate )
			{
				Enemy._CanNotGetHit = bCannotGetHitRetaliateLastSetting;
			}
		}
    }
}
