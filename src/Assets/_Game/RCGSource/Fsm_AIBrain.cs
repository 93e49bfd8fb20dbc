using VALLARIA;

// The enemies' AI state machine, a component beside the EnemyEnitity; disabling it stops the AI.
// The same machine as Fsm, for AI states.
public class Fsm_AIBrain : Fsm
{
	public AISetting.AttackDetails mAttackDetail_ToUse;

	public static Fsm_AIBrain Init_AIBrain(EnemyEnitity owner)
	{
		Fsm_AIBrain brain = owner.GetComponent<Fsm_AIBrain>();
		if (brain == null)
		{
			brain = owner.gameObject.AddComponent<Fsm_AIBrain>();
		}

		brain._owner = owner;
		return brain;
	}

	// Waiting to attack, closing in to attack, or attacking, now or as the next state.
	public bool IsAboutToOrIsAttackingSomeone()
	{
		return IsAttackState(GetCurrentState()) || IsAttackState(GetNextState());
	}

	private static bool IsAttackState(IState state)
	{
		return state is AI_ReadyToAttack
			|| state is AI_MoveToAttackRange
			|| state is AI_DoAttack_QuickCombo
			|| state is AI_DoAttack_Heavy
			|| state is AI_DoAttack_ForwardHeavy
			|| state is AI_DoAttack_Special
			|| state is AI_DoAttack_ForwardSpecial
			|| state is AI_DoAttack_JumpQuick
			|| state is AI_DoAttack_JumpHeavy
			|| state is AI_DoAttack_Running_Base;
	}
}
