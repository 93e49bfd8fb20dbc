/*
 * Holds one dialog line with its speaker, text, font and voice-over data, plus helpers that decide
 * how it interacts with the next speaker.
 */
using UnityEngine;
using NaughtyAttributes;
using TMPro;

[System.Serializable]
public class DialogMessage
{
	public string VOName;
	public string Narrator;
	public PlayerCharacters PlayerCharacterIfPassive;
	public Sprite PlayerHUDIfPassive;
	public DialogCharacterTypes Character;
	public string Message;
	public Color NarratorTextColor;
	public DialogCharacterTypes[] Overwritters;

	// Added for Sub type Icon
	public DialogSubType Subtype = DialogSubType.Count;

	//Check if the Font is Changed Due to Language
	public TMP_FontAsset FontAsset;
	public Material FontMaterial;


	//Check VO.
	public bool HasVO;
	[ShowIf("HasVO")]
	public string VO;

	public bool ImmediateOverwrite {
		get {
			return Character == DialogCharacterTypes.Quest;
		}
	}

	public string GetVOName() {
		// Both null and empty come back as string.Empty, so callers never get null.
		if (!string.IsNullOrEmpty( VOName)) {
			return VOName; 
		}

		return string.Empty;
	}

	public bool CanOverwrite(DialogCharacterTypes _nextNarrator) {
		bool _can = false;
		// Scans every entry instead of stopping at the first match, and returns true if
		// _nextNarrator appears anywhere in Overwritters.
		for (int i = 0; i < Overwritters.Length;i++) {
			if (Overwritters[i] == _nextNarrator) {
				_can = true;
			}
		}
		return _can;
	}

	public bool IsPlayerCharacterChat() {
		// PlayerCharacters.Count serves as the no-character value, so a passive line counts as a
		// player chat only when a real character is set.
		return Character == DialogCharacterTypes.Passive && PlayerCharacterIfPassive != PlayerCharacters.Count;
	}
}
