namespace VALLARIA
{
	/// <summary>
	/// EnemyMasterIdle:
	/// A state when master player waiting to do move.
	/// </summary>
	public class EnemyMasterIdle : EnemyStates
	{
        #region Properties
		protected override string EnterAnim
		{
			get
			{
				return Enemy.ClassName + "MasterIdle";
			}
		}

		#endregion Properties
		
		public override void OnEnter()
		{
			base.OnEnter();

			Enemy.EntityPhysics.Velocity = UnityEngine.Vector3.zero;
		}

    }

	/// <summary>
	/// EnemySlaveIdle:
	/// A state when slave player waiting to do move.
	/// </summary>
	public class EnemySlaveIdle : EnemyStates
	{
		#region Properties

		protected override string EnterAnim
		{
			get
			{
				return Enemy.ClassName + "SlaveIdle";
			}
		}

		#endregion Properties


		public override void OnEnter()
		{
			base.OnEnter();

			Enemy.EntityPhysics.ApplyGravity = false;

			if (Enemy._CanBeRecruted)
			{
				Enemy.ShowCanRecruitIcon();
			}
		}

		public override void OnExit()
		{
			base.OnExit();
			Enemy.DestroyCanRecruitIcon();
		}
	}

}
