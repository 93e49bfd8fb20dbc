/*
 * Runs Abobo's big-breath attack as three states. The start state clears all rocks and waits for
 * its animation, then enters the loop. The loop turns on falling small debris, plays the breath
 * voice and counts down Enemy.fBigBreathTime, calling State_BigBreath_FixedUpdate on every fixed
 * step. When the countdown ends it moves to the end state, which waits for its animation, returns
 * to EnemyIdle and calls End_BigBreath as it exits.
 */
using UnityEngine;

namespace VALLARIA
{
	public class Abobo_BigBreathStart : AboboState
	{
		protected override string EnterAnim { get { return Enemy.ClassName + "BigBreathStart"; } }

		public override void OnEnter()
		{
			base.OnEnter();
			Enemy.DestroyAllRocks();
		}

		public override void OnFixedUpdate()
		{
			if(!Enemy.IsAnimFinished()) return;
			ChangeState<Abobo_BigBreathLoop>(100);
		}
	}

	public class Abobo_BigBreathLoop : AboboState
	{
		float fTimerCountdown = 0;
		/// <summary>
		/// Set only when the countdown runs out, so that OnExit can tell a timed finish from any
		/// other way of leaving the loop.
		/// </summary>
		bool bExitByBigBreathEnd = false;

		public override void OnEnter()
		{
			base.OnEnter();
			bExitByBigBreathEnd = false;
			fTimerCountdown = Enemy.fBigBreathTime;
			Enemy.m_DebrisController.Enable_FallSmallDebris(true);
			RCGAudio.instance.PlayOneShot(Enemy.sfx_vo_BigbreathLoop, Enemy.transform.position);
		}
		protected override string EnterAnim { get { return Enemy.ClassName + "BigBreathLoop"; } }
		public override void OnUpdate()
		{
			base.OnUpdate();
		}

		public override void OnFixedUpdate()
		{
			fTimerCountdown -= Time.fixedDeltaTime;
			if (fTimerCountdown <= 0)
			{
				// Set before the state change so that OnExit sees it and leaves End_BigBreath to
				// Abobo_BigBreathEnd.
				bExitByBigBreathEnd = true;
				ChangeState<Abobo_BigBreathEnd>();
				return;
			}

			Enemy.State_BigBreath_FixedUpdate();


		}

		public override void OnExit()
		{
			base.OnExit();
			Enemy.m_DebrisController.Enable_FallSmallDebris(false);
			
			// Any exit other than the timeout ends the breath here with true. The timed route ends
			// it later, in Abobo_BigBreathEnd.OnExit, with no argument.
			if (bExitByBigBreathEnd == false)
				Enemy.End_BigBreath(true);
		}
	}

	public class Abobo_BigBreathEnd : AboboState
	{
		protected override string EnterAnim { get { return Enemy.ClassName + "BigBreathEnd"; } }

		public override void OnFixedUpdate()
		{
			if(!Enemy.IsAnimFinished()) return;
			ChangeState<EnemyIdle>(-1);
		}

		public override void OnExit()
		{
			base.OnExit();
			Enemy.End_BigBreath();
		}
	}
}
