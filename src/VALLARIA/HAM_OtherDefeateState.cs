/*
 * Plays the partner-defeated animation and moves to its looping version once the animation
 * finishes.
 */
using UnityEngine;
using DG.Tweening;

namespace VALLARIA
{ 
	public class HAM_OtherDefeatState : HasabeAndMamiState
	{
		protected override string EnterAnim
		{
			get { return( Enemy.ClassName + "OtherDefeated" ); }
		}

		public override void OnFixedUpdate ()
		{
			if( Enemy.IsAnimFinished() == false )
				return;

			ChangeState<HAM_OtherDefeatState_Loop>();
		}
	}
}
