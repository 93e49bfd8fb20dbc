/*
 * Plays the twirl-end animation while pinning the facing: +1 for class names starting with H, -1
 * otherwise. When the animation finishes it plays the dizzy sound and switches to EnemyGroggy.
 */
using UnityEngine;
using DG.Tweening;

namespace VALLARIA
{ 
	public class HAM_DoubleTornado_TwirlLanding : HasabeAndMamiState
	{
		protected override string EnterAnim
		{
			get {
				return( Enemy.ClassName + "DoubleTornadoTwirlEnd" );
			}
		}

		int nFacing;

		public override void OnEnter ()
		{
			base.OnEnter();

			if( Enemy.ClassName.StartsWith( "H" ) == true )
			{
				nFacing = 1;
			}
			else
			{
				nFacing = -1;
			}

			Enemy.Facing.SetFacingFromSign( nFacing );
		}

		public override void OnFixedUpdate ()
		{
			base.OnFixedUpdate();

			// The facing is set again on every step, not only on entry.
			Enemy.Facing.SetFacingFromSign( nFacing );

			if( Enemy.IsAnimFinished() == false )
				return;

			Enemy.PlayDizzySfx();
			ChangeState<EnemyGroggy>( 999 );
		}
	}
}
