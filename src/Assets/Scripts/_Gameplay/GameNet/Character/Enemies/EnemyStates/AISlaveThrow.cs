/*
 * Enemy state while a master throws this enemy. It plays the slave clip named by the master's
 * current throw move and locks itself to the master's offset. After the clip ends, it waits until
 * the master's move lets it go, then falls or takes the grounded next state.
 */
namespace VALLARIA
{
	/// <summary>
	/// EnemySlaveThrow:
	/// A move that master can use to throw slave player.
	/// </summary>
	public class EnemySlaveThrow : EnemyStates
	{
        #region Variables
		
		ThrowMoveDescription masterMove;

		#endregion Variables

        #region Methods

        public override void OnEnter()
		{
			masterMove = Enemy.Puppet.Master.CurrentMove as ThrowMoveDescription;

			if (masterMove != null && masterMove.GrabHit == false)
			{
				Enemy.PlayAnimation(Enemy.ClassName + masterMove.SlaveMoveName);
			}

			Enemy.Puppet.GrabBehind = false;
			Enemy.Puppet.LockToOffset();

			bool bAnimationFinishTest = Enemy.IsAnimFinished();

			Enemy.RefreshAnimator();

			UnityEngine.Debug.LogFormat("bAnimationFinishTest = {0}", bAnimationFinishTest);

			Enemy.EntityPhysics.ApplyGravity = true;

			Input.LockStandardButtonPress = true;

			Enemy.EntityPhysics.ApplyGravity = false;
			Enemy.EntityPhysics.SetVelocityY(0.0f);
			Enemy.EntityPhysics.SetVelocityX(0.0f);
		}

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();

			if (Enemy.IsAnimFinished() == false)
			{
				return;
			}

			// Stays in this state while the master is still on the same move and that move either
			// opts out of the standard end of animation or is a grab hit.
			if (	Enemy.Puppet.Master != null
				&&  Enemy.Puppet.Master.CurrentMove == masterMove
				&& 	masterMove != null
				&&	(masterMove._UseStandardEndOfAnimation == false
				||	masterMove.GrabHit))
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

		#endregion Methods
	}
}
