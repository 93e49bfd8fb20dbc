/*
 * Holds the eight dialog line sets of one character, filled from a CharacterDialogs through
 * reflection on fields with matching names.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Dialogs
{
	public string[] SeePlayer;
	public string[] KillPlayer;
	public string[] Dies;
	public string[] IfInterrupted;
	public string[] JustHit;
	public string[] Weakened;
	public string[] Gloat;
	public string[] Misc;

	public string[] GetDialog(DialogTypes _type) {
		return GetType().GetField(_type.ToString()).GetValue(this) as string[];
	}

	public void SetDialogs(CharacterDialogs _data) {
		// DialogTypes values 0 to 7 must name the eight string array fields, both here and on
		// CharacterDialogs.
		for (int i = 0; i < 8; i++) {
			DialogTypes _type = (DialogTypes)i;
			GetType().GetField(_type.ToString()).SetValue(this, _data.GetDialogValue(_type));
			string[] _currentValue = GetType().GetField(_type.ToString()).GetValue(this) as string[];
			List<string> _newValue = new List<string>();
			for (int j = 0; j < _currentValue.Length; j++)
			{
				// Entries that are the literal text "null" are dropped into a new array, so ["Hi",
				// "null", "Bye"] becomes ["Hi", "Bye"] and the source arrays stay unchanged.
				if (!_currentValue[j].Equals("null")) {
					_newValue.Add(_currentValue[j]);
				}
			}
			_currentValue = _newValue.ToArray();
			GetType().GetField(_type.ToString()).SetValue(this, _currentValue);
		}
	}
}
