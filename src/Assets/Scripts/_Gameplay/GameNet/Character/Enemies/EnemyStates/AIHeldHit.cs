/*
 * Hit reaction for an enemy that a grabbing player is holding. It reuses EnemyGetHit but turns off
 * horizontal alignment, depth alignment and the victim impulse. On entry it locks standard buttons
 * and rumbles the controller, and it returns to EnemySlaveIdle when the animation ends.
 */
namespace VALLARIA
{
	/// <summary>
	/// EnemyHeldhit:
	/// A player state when the master player is attacking it.
	/// </summary>
	public class EnemyHeldhit : EnemyGetHit
	{
		#region Properties
        protected override bool AlignHorizontal
        {
            get { return false; }
        }

        protected override bool AlignDepthical
        {
            get { return false; }
        }

        protected override bool VictimReactionApplyImpulse
        {
            get { return false; }
        }

		#endregion Properties

		#region Methods

		public override void OnEnter()
		{
			base.OnEnter();

			Input.LockStandardButtonPress = true;

			RumblePlayerController(Singleton<RumbleDefs>.instance.EnemyGrabhit);
		}

		/// <summary>
		/// Does not call base.OnFixedUpdate, so EnemyGetHit's per-step logic never runs in this
		/// state.
		/// </summary>
		public override void OnFixedUpdate()
		{
			if (Enemy.IsAnimFinished() == false)
			{
				return;
			}
			else
			{
				ChangeState<EnemySlaveIdle>();
			}
		}

		#endregion Methods
	}
}
