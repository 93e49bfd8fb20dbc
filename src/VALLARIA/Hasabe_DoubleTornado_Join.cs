/*
 * Plays the join animation, notifying the main boss on entry, and switches to the attacking state
 * once the animation finishes.
 */
using UnityEngine;
using DG.Tweening;

namespace VALLARIA
{
	public class Hasabe_DoubleTornado_Join : HasabeAndMamiState
	{
		protected override string EnterAnim
		{
			get { return( Enemy.ClassName + "DoubleTornadoJoin" ); }
		}

		public override void OnEnter ()
		{
			base.OnEnter();

			Enemy._theMainBossEntity.DoDoubleTornado_BothTogetherStart_OnEnter();
		}

		public override void OnFixedUpdate ()
		{
			if( Enemy.IsAnimFinished() == false )
				return;

			ChangeState<Hasabe_DoubleTornado_Attacking>();
		}
	}
}
