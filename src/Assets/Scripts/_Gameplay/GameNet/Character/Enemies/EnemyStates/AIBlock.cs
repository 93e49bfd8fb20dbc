/*
 * Enemy state for being pushed back while blocking. On entry the enemy throws any carried pickup
 * and standard button presses are locked. Each physics step checks for a fall, and once the
 * animation ends the state moves to EnemyFall or to the grounded follow-up state.
 */
namespace VALLARIA
{
	public class EnemyBlockPushedByPlayer : EnemyStates
	{
        #region Properties
		protected override string EnterAnim
		{
			get
			{
				return	Enemy.ClassName +"BlockPushedByPlayer";
			}
		}

		#endregion Properties

        #region Methods
		public override void OnEnter()
		{
			base.OnEnter();

			if (Enemy.IsCarryingPickupObject())
			{
				Enemy.ThrowPickup(true);
			}

			Input.LockStandardButtonPress = true;

		}

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();
			Enemy.CheckFall();

			if (Enemy.IsAnimFinished() == false)
			{
				return;
			}

			if (Enemy.IsGrounded == false)
			{
				ChangeState<EnemyFall>();
			}
			else
			{
				SetOnGroundNextState();
			}
		}

		public override void OnExit()
		{
			base.OnExit();
		}
        #endregion Methods
	}
}
