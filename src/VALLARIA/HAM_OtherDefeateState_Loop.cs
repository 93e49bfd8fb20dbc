/*
 * Loops the partner-defeated animation and sets the enemy's HUD-ready flag after 3 seconds of
 * OnUpdate time in the state.
 */
using UnityEngine;
using DG.Tweening;

namespace VALLARIA
{ 
	public class HAM_OtherDefeatState_Loop : HasabeAndMamiState
	{
		protected override string EnterAnim
		{
			get { return( Enemy.ClassName + "OtherDefeated_Loop" ); }
		}

		float fTimeInState = 0f;
		public override void OnEnter ()
		{
			base.OnEnter();
			// Clearing the flag and the timer on entry makes every entry wait the full 3 seconds
			// again.
			Enemy._ReadyToChangeHud = false;
			fTimeInState = 0f;
		}

		public override void OnUpdate ()
		{
			base.OnUpdate();
			fTimeInState += Time.deltaTime;

			if( fTimeInState >= 3f )
			{
				Enemy._ReadyToChangeHud = true;
			}

		}
	}
}
