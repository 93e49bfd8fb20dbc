/*
 * Plays the get-up animation after the partner's defeat and returns to EnemyIdle once it finishes.
 */
using UnityEngine;
using DG.Tweening;

namespace VALLARIA
{ 
	public class HAM_GetupAfterOtherDefeat : HasabeAndMamiState
	{
		protected override string EnterAnim
		{
			get { return( Enemy.ClassName + "GetupAfterOtherDefeat" ); }
		}

		public override void OnFixedUpdate ()
		{
			if( Enemy.IsAnimFinished() == false )
				return;

			ChangeState<EnemyIdle>();
		}
	}
}
