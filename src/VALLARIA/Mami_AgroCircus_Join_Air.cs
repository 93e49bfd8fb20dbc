/*
 * Holds the enemy still in the air with gravity off while the air join animation plays, and
 * notifies the main boss on entry. It then starts the ball-rolling state. On exit it keeps gravity
 * off and tells the main boss the join is complete.
 */
using UnityEngine;
using DG.Tweening;

namespace VALLARIA
{ 
	public class Mami_AgroCircus_Join_Air : HasabeAndMamiState
	{
		protected override string EnterAnim
		{
			get { return( Enemy.ClassName + "_AgroCircus_Join_Air" ); }
		}

		public override void OnEnter ()
		{
			base.OnEnter();

			Enemy.EntityPhysics.ApplyGravity = false;
			Enemy.EntityPhysics.Velocity = Vector3.zero;
			Enemy._theMainBossEntity.DoAgroCircus_BothTogetherStartAir_OnEnter();
		}

		public override void OnFixedUpdate ()
		{
			if( Enemy.IsAnimFinished() == false )
				return;

			ChangeState<Mami_AgroCircus_BallRolling>();
		}


		public override void OnExit ()
		{
			base.OnExit();

			Enemy.EntityPhysics.ApplyGravity = false;
			Enemy._theMainBossEntity.DoAgroCircus_FinishJoinTogether();
		}
	}
}
