/*
 * States for swinging a carried pickup object in the air or on the ground, plus the state played
 * when the object is lost mid-swing. Each swing picks a Heavy or Light animation from the carried
 * object. Every fixed update it checks that the object is still held; if not, it goes to the break
 * animation when grounded or to a fall when airborne, passing 100 to ChangeState. Once the swing
 * animation finishes, a grounded enemy returns to carry idle and an airborne one falls. The break
 * state locks standard button presses and returns to idle after its animation.
 */
namespace VALLARIA
{
	/// <summary>
	/// EnemyObjectSwingInAir:
	/// A state when the player is swing a object(weapon) in air.
	/// </summary>
	public class EnemyObjectSwingInAir : EnemyStates
	{
		#region Properties

		protected override string EnterAnim
		{
			get { return Enemy.ClassName + (Enemy.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectSwingInAir"; }
		}

		protected override string EnterAnim_Weapon
		{
			get { return "Attack"; }
		}
		#endregion Properties

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();

			bool bIamCarryingAnObject = false;
			if (Enemy.IsCarryingPickupObject())
			{
				bIamCarryingAnObject = true;
			}

			if (bIamCarryingAnObject == false)
			{
				if (Enemy.IsGrounded)
				{
					// There is no return here, so JumpFallUpdate still runs this frame; the final
					// branch is skipped because the flag stays false.
					ChangeState<EnemyObjectBreakWeaponAtSwing>(100);
				}
				else
				{
					ChangeState<EnemyFall>(100);
				}
			}

			JumpFallUpdate(true);

			if (Enemy.IsAnimFinished() == false)
			{
				return;
			}

			if (bIamCarryingAnObject)
			{
				if (Enemy.IsGrounded)
				{
					ChangeState<EnemyObjectCarryIdle>();
				}
				else
				{
					ChangeState<EnemyFall>();
				}
			}
		}
	}

	/// <summary>
	/// EnemyObjectSwing:
	/// A state when the player is swing a object(weapon) on ground.
	/// </summary>
	public class EnemyObjectSwing : EnemyStates
	{
		#region Properties

		protected override string EnterAnim
		{
			get { return Enemy.ClassName + (Enemy.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectSwing"; }
		}

		protected override string EnterAnim_Weapon
		{
			get { return "Attack"; }
		}

		#endregion Properties

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();

			if (Enemy.IsCarryingPickupObject() == false)
			{
				if (Enemy.IsGrounded)
				{
					ChangeState<EnemyObjectBreakWeaponAtSwing>(100);
				}
				else
				{
					ChangeState<EnemyFall>(100);
				}
				return;
			}

			if (Enemy.Fsm.IsPreviousState<EnemyObjectCarryRun>())
			{
				// Keeps running momentum in the swing when it started from a carry run: each fixed
				// update adds WalkRunSpeed along the facing direction. For example, a speed of 4
				// with a FacingSign of -1 adds (-4, 0, 0).
				Enemy.addingVelocityPerFrame += new UnityEngine.Vector3(Enemy.WalkRunSpeed * Enemy.Facing.FacingSign, 0, 0);
			}

			if (Enemy.IsAnimFinished() == false)
			{
				return;
			}

			if (Enemy.IsGrounded)
			{
				ChangeState<EnemyObjectCarryIdle>();
			}
			else
			{
				ChangeState<EnemyFall>();
			}
		}
	}

	/// <summary>
	/// EnemyObjectBreakWeaponAtSwing:
	/// A state when the player just broke weapon at swing.
	/// </summary>
	public class EnemyObjectBreakWeaponAtSwing : EnemyStates
	{
		#region Properties

		protected override string EnterAnim
		{
			get { return Enemy.ClassName + "LightObjectBreakAtSwing"; }
		}

		#endregion Properties


		public override void OnEnter()
		{
			base.OnEnter();
			Input.LockStandardButtonPress = true;
		}

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();

			if (Enemy.IsAnimFinished() == false)
			{
				return;
			}
			ChangeState<EnemyIdle>();
		}

		public override void OnExit()
		{
			base.OnExit();
		}
	}
}
