/*
 * Serializable holder for a player's stamina and special values as plain integers.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PlayerSave {
	public int Stamina;
	public int Special;
}
