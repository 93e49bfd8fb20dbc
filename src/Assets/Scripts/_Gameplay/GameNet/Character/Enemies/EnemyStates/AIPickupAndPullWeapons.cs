/*
 * Enemy states for handling a pickup object: picking it up, standing, walking and running while
 * carrying it, and throwing it. Each animation name is ClassName, then Heavy or Light from
 * PickupObject.IsHeavy, then a suffix, and each state also gives its own weapon clip name. Pickup
 * moves to carry idle once its animation ends. The carry states poll input each frame to switch
 * between idle, walk and run, or to leave for throw, swing or jump. A throw ends in EnemyIdle or
 * EnemyFall, depending on ground contact.
 */
namespace VALLARIA
{
	/// <summary>
	/// EnemyPickupObject:
	/// A state when player trying to pickup a object.
	/// </summary>
	public class EnemyPickupObject : EnemyStates 
	{
        #region Properties

		protected override string EnterAnim
		{
			get
			{
				// Reads PickupObject with no null check, so an object must be assigned before this
				// state starts. A heavy object gives ClassName + "HeavyObjectPickup".
				return Enemy.ClassName + (Enemy.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectPickup";
			}
		}
		protected override string EnterAnim_Weapon
		{
			get
			{
				return "Pickup";
			}
		}

		#endregion Properties


        #region Methods

		public override void OnEnter()
		{
			base.OnEnter();

			Enemy.antiInfinite.Reset();
			// The enemy cannot be hit while lifting. OnExit clears the flag again, whichever state
			// follows.
			Enemy._CanNotGetHit = true;
			Input.LockStandardButtonPress = true;
		}

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();

			if (Enemy.IsAnimFinished() == false)
			{
				return;
			}

			ChangeState<EnemyObjectCarryIdle>();
		}

		public override void OnExit()
		{
			base.OnExit();
			Enemy._CanNotGetHit = false;
		}

		#endregion Methods
	}

	/// <summary>
	/// EnemyObjectCarryIdle:
	/// A state when player is carrying a object and keep still.
	/// </summary>
	public class EnemyObjectCarryIdle : EnemyStates
	{
		#region Properties

		protected override string EnterAnim
		{
			get
			{
				return Enemy.ClassName + (Enemy.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectCarryIdle";
			}
		}
		protected override string EnterAnim_Weapon
		{
			get
			{
				return "Idle";
			}
		}

		#endregion Properties

		public override void OnUpdate()
		{
			base.OnUpdate();

			// Once the object is gone, the method returns before any transition and before
			// CheckFall, so the state stays as it is.
			if (Enemy.IsCarryingPickupObject() == false)
			{
				return;
			}

			// Checks run in priority order: a heavy attack input throws before a swing, a quick
			// special throw, a jump or starting to walk is considered.
			if (Enemy.CombatInput.Heavy)
			{
				ChangeState<EnemyObjectThrow>();
			}
			else if (Enemy.CanSwingPickup())
			{
				ChangeState<EnemyObjectSwing>();
			}
			else if (Enemy.QuickHeavySpecialPerformThrow())
			{
				ChangeState<EnemyObjectThrow>();
			}
			else if (Input.Jump)
			{
				ChangeState<EnemyJump>();
			}
			else if (Enemy.CanWalk())
			{
				ChangeState<EnemyObjectCarryWalk>();
			}

			// Runs even after a ChangeState call above, so a fall check happens on every frame
			// spent carrying.
			Enemy.CheckFall();
		}
	}

	/// <summary>
	/// EnemyObjectCarryWalk:
	/// A state when player is carrying a object and walk.
	/// </summary>
	public class EnemyObjectCarryWalk : EnemyStates
	{
		#region Properties

		protected override string EnterAnim
		{
			get
			{
				return Enemy.ClassName + (Enemy.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectCarryWalk";
			}
		}
		protected override string EnterAnim_Weapon
		{
			get
			{
				return "Walk";
			}
		}

		#endregion Properties

		public override void OnEnter()
		{
			base.OnEnter();
			Enemy.EnableGroundControl();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			if (Enemy.IsCarryingPickupObject() == false)
			{
				return;
			}

			if (Enemy.CombatInput.Heavy)
			{
				ChangeState<EnemyObjectThrow>();
			}
			else if (Enemy.CanSwingPickup())
			{
				ChangeState<EnemyObjectSwing>();
			}
			else if (Enemy.QuickHeavySpecialPerformThrow())
			{
				ChangeState<EnemyObjectThrow>();
			}
			else if (Input.Jump)
			{
				ChangeState<EnemyJump>();
			}
			else if (Enemy.CanWalk() == false)
			{
				ChangeState<EnemyObjectCarryIdle>();
			}
			else if (Enemy.CanRun())
			{
				ChangeState<EnemyObjectCarryRun>();
			}

			Enemy.CheckFall();
		}
	}

	/// <summary>
	/// EnemyObjectCarryRun:
	/// A state when player is carrying a object and run.
	/// </summary>
	public class EnemyObjectCarryRun : EnemyObjectCarryWalk
	{
		#region Properties

		protected override string EnterAnim
		{
			get
			{
				return Enemy.ClassName + (Enemy.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectCarryRun";
			}
		}
		protected override string EnterAnim_Weapon
		{
			get
			{
				return "Run";
			}
		}

		#endregion Properties

		public override void OnEnter()
		{
			base.OnEnter();
			Enemy.EnableGroundControl();
		}

		public override void OnUpdate()
		{
			// base.OnUpdate runs EnemyObjectCarryWalk's checks first, so throw, swing, jump, idle
			// or run can already be chosen there. The checks below then add a way back to walk.
			base.OnUpdate();

			if (Enemy.IsCarryingPickupObject() == false)
			{
				return;
			}
			
			// Vertical-only input means walking: VerticalDir 1 with HorizontalDir 0 switches to
			// EnemyObjectCarryWalk, while any horizontal input keeps the run.
			if (	UnityEngine.Mathf.Abs(Input.VerticalDir)		> 0
				&&	UnityEngine.Mathf.Approximately(Input.HorizontalDir, 0.0f))
			{
				ChangeState<EnemyObjectCarryWalk>();
			}
			else if (Enemy.CombatInput.Heavy)
			{
				ChangeState<EnemyObjectThrow>();
			}
			else if (Enemy.CanSwingPickup())
			{
				ChangeState<EnemyObjectSwing>();
			}
			else if (Enemy.QuickHeavySpecialPerformThrow())
			{
				ChangeState<EnemyObjectThrow>();
			}
		}
	}

	/// <summary>
	/// EnemyObjectThrow:
	/// A state when player is going to throw a object.
	/// </summary>
	public class EnemyObjectThrow : EnemyStates
	{
        #region Properties

		protected override string EnterAnim
		{
			get
			{
				return Enemy.ClassName + (Enemy.PickupObject.IsHeavy ? "Heavy" : "Light") + "ObjectThrow";
			}
		}
		protected override string EnterAnim_Weapon
		{
			get
			{
				return "Throw";
			}
		}

		#endregion Properties

		public override void OnEnter()
		{
			base.OnEnter();
			Input.LockStandardButtonPress = true;
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
		}

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();

			if (Enemy.IsAnimFinished() == false)
			{
				return;
			}

			if (Enemy.IsGrounded)
			{
				ChangeState<EnemyIdle>();
			}
			else
			{
				ChangeState<EnemyFall>();
			}
		}
	}
}
