/*
 * Enemy state for the top-down climb transition. On entry gravity and velocity are cleared and any
 * pickup is dropped. When the animation ends, the enemy is placed on the climbable surface and
 * passed to EnemyClimb. Leaving the state resets the navmesh path.
 */
namespace VALLARIA
{
	/// <summary>
	/// EnemyClimbTopDown:
	///		A player state that play top down trantision climb animation.
	/// </summary>
	public class EnemyClimbTopDown : EnemyStates
	{
        #region Properties
        protected override string EnterAnim
		{
			get
			{
				return Enemy.ClassName + "ClimbTopDown";
			}
		}

		#endregion Properties

		public override void OnEnter()
		{
			base.OnEnter();
			Enemy.EntityPhysics.ApplyGravity = false;
			Enemy.EntityPhysics.Velocity = UnityEngine.Vector3.zero;
			Enemy.DropPickupObject();
			Input.LockStandardButtonPress = true;
		}

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();

			if (Enemy.IsAnimFinished())
			{
				// Keeps x, takes z from the climbable's position, and sets y to the climbable
				// height minus ClimbTopOffset minus 0.1. ClimablePos() must have a value here, or
				// .Value throws.
				Enemy.Rigidbody.position = new UnityEngine.Vector3(Enemy.Rigidbody.position.x, Enemy.Climb.ClimableHeight() - Enemy.Climb.ClimbTopOffset - 0.1f, Enemy.Climb.ClimablePos().Value.z);
				Enemy.Climb.TouchClimableSurface(Enemy.Climb.CurrentClimable);
				ChangeState<EnemyClimb>();
			}
		}

		public override void OnExit()
		{
			base.OnExit();
			Enemy.mNavMeshAgent.ResetPath();
		}
	}
}
