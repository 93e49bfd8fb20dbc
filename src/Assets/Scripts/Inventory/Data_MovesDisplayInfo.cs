/*
 * Shared display settings for move cells: the input icon set, a background sprite per move type,
 * and selected and unselected materials. The backgrounds live in two arrays so the inspector can
 * show either a plain list or a NaughtyAttributes reorderable list. ToggleReorderable, an
 * inspector button, switches which one is shown and which one BackgroundSprites returns.
 */
using NaughtyAttributes;
using UnityEngine;

[CreateAssetMenu(fileName = "MovesDisplayData", menuName = "Assets/Moves/DisplayData", order = 1)]
public class Data_MovesDisplayInfo : ScriptableObject {
	[SerializeField]
	private Data_MovesInputIcons _movesIcons;
	
	[ShowIf("_showingRegular")]
	[SerializeField]
	protected MoveTypeSprite[] _backgrounds;

	[ShowIf("_showingReorderable")]
	[ReorderableList]
	[SerializeField]
	protected MoveTypeSprite[] _backgroundsReorder;
	
	[Space]
	[SerializeField]
	protected Material _materialSelected;

	[SerializeField]
	protected Material _materialUnselected;

    /// <summary>
    /// These two flags are kept opposite; being unserialized, they return to the regular view when
    /// the asset is reloaded.
    /// </summary>
    protected bool _showingReorderable= false;
    protected bool _showingRegular = true;



	public Data_MovesInputIcons MoveIcons {
		get { return _movesIcons; }
	}

	public MoveTypeSprite[] BackgroundSprites {
		get {
            return _showingRegular?_backgrounds:_backgroundsReorder;
		}
	}

    public Material MaterialSelected {
		get { return _materialSelected; }
	}

	public Material MaterialUnselected {
		get { return _materialUnselected; }
	}

	[System.Serializable]
	public class MoveTypeSprite {
		[ReadOnly]
		[SerializeField]
		private string _name;

		public MoveTypes Type;
		public Sprite Background;

		public void SetName(string _newName) {
			_name = _newName;
		}
    }

    [Button("Toggle Reorderable")]
    protected void ToggleReorderable()
    {
        if (_showingRegular)
        {
            _showingRegular = false;
            _showingReorderable = true;

            // Labels each entry with its Type name, because _name is read-only in the inspector.
            for(int i = 0; i < _backgrounds.Length; i++)
            {
                _backgrounds[i].SetName(_backgrounds[i].Type.ToString());
            }

            // Both fields now reference the same array, so while the asset stays loaded, edits in
            // one view show in the other.
            _backgroundsReorder = _backgrounds;

        }
        else
        {
            _showingRegular = true;
            _showingReorderable = false;
            _backgrounds = _backgroundsReorder;
        }
    }
}
