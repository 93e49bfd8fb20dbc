/*
 * Runs Abobo's rock throw as a chain of states: pickup, then hold, then throw, then EnemyIdle. The
 * pickup sets an animation armor hit point while its animation plays and calls it again with -1 on
 * exit. The hold state keeps Abobo facing the target, turns on the pickup alert and waits one
 * second of fixed time. The throw waits for its animation, then tells the AI to change state.
 */
using UnityEngine;

namespace VALLARIA
{
	public class Abobo_PickupRock : AboboState
	{
		protected override string EnterAnim { get { return "AboboRockPickup"; } }

		public override void OnEnter()
		{
			base.OnEnter();
			// Paired with the call in OnExit, which passes -1.
			Enemy.SetToAnimArmorHitPoint();
		}

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();
			if(Enemy.IsAnimFinished())
			{
				ChangeState<Abobo_RockIdle>();
			}
		}

		public override void OnExit()
		{
			base.OnExit();
			Enemy.SetToAnimArmorHitPoint(-1);
		}
	}


	public class Abobo_RockIdle : AboboState
	{
		float mWaitUntilThrow = 0;
		protected override string EnterAnim { get { return "AboboRockIdle"; } }

		public override void OnEnter()
		{
			base.OnEnter();
			Enemy._AlwaysFaceTarget = true;
			// Counted down in fixed-step time; for example, at 0.02 s per step the throw starts
			// after 50 steps.
			mWaitUntilThrow = 1f;
			Enemy.TurnOnPickupAlert();
		}

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();
			mWaitUntilThrow -= Time.fixedDeltaTime;
			if(mWaitUntilThrow <= 0)
			{
                ChangeState<Abobo_RockThrow>();
            }
		}

		public override void OnExit()
		{
			base.OnExit();
			
		}
	}

	public class Abobo_RockThrow : AboboState
	{
		protected override string EnterAnim { get { return "AboboRockThrow"; } }
	

		public override void OnEnter()
		{
			base.OnEnter();
		}

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();
			if(Enemy.IsAnimFinished())
			{
				// The AI is told to change state before the entity drops to idle.
				Enemy.SetAIChangeState();
				ChangeState<EnemyIdle>();
			}
		}

		public override void OnExit()
		{
			base.OnExit();
		}
	}
}
