namespace VALLARIA
{
	/// <summary>
	/// EnemyGroggy:
	///		When a enemy was hit too many times, they will fall down to groggy state and can not do commands at all.
	///		After a few seconds, if sill no action against, the enemy will restore from the groggy state.
	/// </summary>
	public class EnemyGroggy : EnemyStates
	{
        #region Properties
		protected override string EnterAnim
		{
			get
			{
				return	Enemy.ClassName + "Groggy";
			}
		}

		#endregion Properties

		public override void OnEnter()
		{
			base.OnEnter();
			
			Enemy.IsGroggy = true;
			Enemy.EnterGroggy();
			Enemy.antiInfinite.Reset();

			Enemy.Stun.SetStunned();
			Input.LockStandardButtonPress = true;
		}

		public override void OnUpdate()
		{		
			base.OnUpdate();

			if (	!Enemy._Groggy_DoNotGoToBeg
				&&	CanGoToBeggingState())
			{
				ChangeState<EnemyBegging>();
				Enemy.EnterBegging();

				return;
			}

			if (Enemy.Stun.Stunned == false)
			{
				ChangeState<EnemyIdle>();
			}
		}

		public override void OnExit()
		{
			base.OnExit();
			
			Enemy.IsGroggy = false;
			Enemy._Groggy_DoNotGoToBeg = false;
			Enemy.Stun.Reset();
		}
	}
}
