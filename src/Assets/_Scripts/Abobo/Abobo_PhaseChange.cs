/*
 * Holds Abobo's taunt state and its phase-change sequence: Abobo_PhaseChange, then
 * Abobo_PhaseChangeWait for about one second, then Abobo_PhaseChangeEnd, then EnemyIdle. Entering
 * the sequence turns off the AI brain and makes the boss unhittable. It applies the phase from
 * health, plays that phase's audio, points the camera at the boss, and locks and protects all
 * players. The player and camera locks are undone as the first state exits. The boss is made
 * unhittable again in the later states, and only the end state's exit turns the AI back on, tries
 * a special attack and may send the AI to a rock.
 */
using UnityEngine;

namespace VALLARIA
{
	public class Abobo_TauntAfterAttack : AboboState
	{

		protected override string EnterAnim { get { return "AboboTauntAfterAttack"; } }

		public override void OnEnter()
		{
			base.OnEnter();
			// The brain stays off for the whole taunt animation. OnExit also turns it back on, so
			// the AI does not stay off if the taunt is left early.
			Enemy.AIBrain_SetEnable(false);
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			if (Enemy.IsAnimFinished())
			{
				Enemy.AIBrain_SetEnable(true);
				Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy();
				ChangeState<EnemyIdle>();
			}
		}

		public override void OnExit()
		{
			base.OnExit();
			Enemy.AIBrain_SetEnable(true);
		}
	}

	public class Abobo_PhaseChange : AboboState
	{

		protected override string EnterAnim { get { return "AboboPhaseChange"; } }

		public override void OnEnter()
		{
			base.OnEnter();
			Enemy.AIBrain_SetEnable(false);
			Enemy._CanNotGetHit = true;
			Enemy.ChangePhaseBaseOnHealthPhase();
			Enemy.PlayPhaseChangeAudio(Enemy.m_HealthPhase);
			// Cleared after the phase has been applied and its audio started above.
			Enemy.m_bPhaseChange = false;
			Enemy.CameraControl_SetWhoToFollow_base( BossBaseEntity.CameraFollowingBase.Boss);
			CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(false);
			CombatEnitityMainManager.GetInstance().EnableCanNotGetHitOnAllPlayers(true);
		}

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();
			if (Enemy.IsAnimFinished())
			{
				ChangeState<Abobo_PhaseChangeWait>();
			}
		}

		public override void OnExit()
		{
			// Undoes the camera, player control and player protection set in OnEnter. The AI brain
			// stays off until Abobo_PhaseChangeEnd exits.
			base.OnExit();
			Enemy._CanNotGetHit = false;
			Enemy.CameraControl_SetWhoToFollow_base(BossBaseEntity.CameraFollowingBase.Players);
			CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(true);
			CombatEnitityMainManager.GetInstance().EnableCanNotGetHitOnAllPlayers(false);

		}
	}

	public class Abobo_PhaseChangeWait : AboboState
	{
		protected override string EnterAnim { get { return "AboboPhaseChange_Loop"; } }
		float fTimeCount = 0;
		public override void OnEnter()
		{
			base.OnEnter();
			fTimeCount = 0;
			// Needed again because Abobo_PhaseChange.OnExit cleared it just before this state
			// began.
			Enemy._CanNotGetHit = true;
		}

		public override void OnFixedUpdate()
		{
			base.OnFixedUpdate();
			fTimeCount += Time.deltaTime;
			// The loop animation holds for just over one second before the target is chosen and
			// the end state begins.
			if (fTimeCount > 1f)
			{
				   Enemy.ChangeState_GoToTargetBaseOnIndexOfAttackBy();
				   ChangeState<Abobo_PhaseChangeEnd>();
				
			}
			
		}
		public override void OnExit()
		{
			base.OnExit();
			CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(true);
			CombatEnitityMainManager.GetInstance().EnableCanNotGetHitOnAllPlayers(false);

		}
	}

	public class Abobo_PhaseChangeEnd : AboboState
	{
		protected override string EnterAnim { get { return "AboboPhaseChange_End"; } }
		float fTimeCount = 0;
		public override void OnEnter()
		{
			base.OnEnter();
			fTimeCount = 0;
			Enemy._CanNotGetHit = true;
		}

		public override void OnFixedUpdate()
		{
			if (Enemy.IsAnimFinished())
			{
				ChangeState<EnemyIdle>();
			}
		}
		public override void OnExit()
		{
			base.OnExit();
			// Final exit of the sequence. It makes the boss hittable, turns the AI brain back on,
			// gives players back control and protection, and then tries a special attack.
			Enemy._CanNotGetHit = false;
			Enemy.AIBrain_SetEnable(true);
			CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(true);
			CombatEnitityMainManager.GetInstance().EnableCanNotGetHitOnAllPlayers(false);
			Enemy.AttemptSpecialAttackAfterPhaseChange();
			// While a world breaker is in progress, the AI is sent straight to its go-to-rock
			// state.
			if (Enemy.IsDoingWorldBreaker())
			{
				Enemy.AI_ChangeState_NonStandard<AI_Abobo_GoToRock>();
			}

		}
	}
}
