/*
 * Holds one character's HUD sprites as an editor-created asset: a main portrait, a set of talking
 * portraits and an idle talking portrait, each exposed through a getter only.
 */
using NaughtyAttributes;
using UnityEngine;

[CreateAssetMenu(fileName = "CharacterHUDDisplay", menuName = "Assets/HUD/Character", order = 1)]
public class Data_CharacterHUDDisplay : ScriptableObject
{
	[SerializeField] private PlayerCharacters _character;
	public PlayerCharacters Character {
		get {
			return _character;
		}
	}

	[SerializeField] private Sprite _portrait;
	public Sprite Portrait {
		get {
			return _portrait;
		}
	}

	[SerializeField] private Sprite[] _chattyPortraits;
	/// <summary>
	/// Returns the serialized array itself, so callers can change its elements.
	/// </summary>
	public Sprite[] ChattyPortaits {
		get {
			return _chattyPortraits;
		}
	}

	[SerializeField] private Sprite _chattyIdlePortrait;
	public Sprite ChattyIdle {
		get {
			return _chattyIdlePortrait;
		}
	}
}
