/*
 * Holds at most one pending MoveDescription for a combat entity. Setting a move replaces any
 * earlier one, and null means none, which is the state HasBufferedMove checks for and
 * ClearBufferedMove restores.
 */
using UnityEngine;
public class BufferedMove
{
	public BufferedMove(CombatEntity combatEntity)
	{
		this._combatEntity = combatEntity;
	}

	public void SetBufferedMove(MoveDescription move)
	{
		this._bufferedMove = move;
	}

	public MoveDescription GetBufferedMove()
	{
		return this._bufferedMove;
	}

	public void ClearBufferedMove()
	{
		this._bufferedMove = null;
	}

	public bool HasBufferedMove()
	{
		return this._bufferedMove != null;
	}

	private CombatEntity _combatEntity;

	private MoveDescription _bufferedMove;
}
