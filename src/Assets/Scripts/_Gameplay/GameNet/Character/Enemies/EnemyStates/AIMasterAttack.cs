namespace VALLARIA
{
	/// <summary>
	/// EnemyMasterAttack:
	/// Master AI's attack state. When it finished its attack, go back to master idle.
	/// </summary>
	public class EnemyMasterAttack : EnemyAttack
	{
		public override void OnFixedUpdate()
		{
			if (Enemy.IsAnimFinished() == false)
			{
				return;
			}

			if (Enemy.Puppet.IsMaster)
			{
				ChangeState<EnemyMasterIdle>();
			}
			else
			{
				base.OnFixedUpdate();
			}

			Input.LockStandardButtonPress = true;
		}
	}

	/// <summary>
	/// EnemyMasterThrow:
	/// Master AI's throw state.
	/// </summary>
	public class EnemyMasterThrow : EnemyAttack
	{
        #region Methods

		public override void OnEnter()
		{
			base.OnEnter();
			Input.LockStandardButtonPress = true;
		}

		public override void OnExit()
		{
			base.OnExit();
		}

        #endregion Methods
	}
}
