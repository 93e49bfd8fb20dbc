/*
 * Maps move inputs to icon sprites; GetIcon scans the list in order and returns the first matching
 * entry's sprite, or null when no entry has that input.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MoveIcons", menuName = "Assets/Moves/IconList", order = 1)]
public class Data_MovesInputIcons : ScriptableObject {
    [SerializeField]
    private MoveIcon[] Moves;

    public Sprite GetIcon(MoveInputs _input) {
        for (int i = 0; i < Moves.Length; i++)
        {
            if (Moves[i].Input == _input)
            {
                return Moves[i].Sprite;
            }
        }
        return null;
    }

	[System.Serializable]
	public class MoveIcon {
		public MoveInputs Input;
		public Sprite Sprite;
	}
}
