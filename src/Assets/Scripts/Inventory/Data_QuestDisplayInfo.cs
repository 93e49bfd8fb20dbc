/*
 * Shared quest-cell look: background sprites in selected and unselected states for critical and
 * optional quests, an inside background colour for each kind, and selected and unselected text
 * colours. The properties are read-only; Data_QuestItem picks among them by quest type.
 */
using NaughtyAttributes;
using UnityEngine;

[CreateAssetMenu(fileName = "QuestDisplayData", menuName = "Assets/Quests/DisplayData", order = 1)]
public class Data_QuestDisplayInfo : ScriptableObject {

    [SerializeField]
    protected Sprite _criticalBackgroundColorSelected;

    [SerializeField]
    protected Sprite _criticalBackgroundColorUnselected;

    [SerializeField]
    protected Sprite _optionalBackgroundColorSelected;

    /// <summary>
    /// The property OptionalBackgroundColorUnselected returns this field; renaming the field would
    /// drop the value already serialized in existing assets.
    /// </summary>
    [SerializeField]
    protected Sprite _optionalBackgroundcolorUnselected;

    [SerializeField]
    protected Color _criticalInsideBackgroundColor;

    [SerializeField]
    protected Color _optionalInsideBackgroundColor;


    /// <summary>
    /// These defaults apply only to newly created assets; saved assets keep their serialized
    /// colours.
    /// </summary>
    [SerializeField]
	protected Color _textColorSelected = Color.white;

    [SerializeField]
	protected Color _textColorUnselected = Color.gray;

    public Sprite CriticalBackgroundColorSelected {
        get { return _criticalBackgroundColorSelected; }
    }

    public Sprite CriticalBackgroundColorUnselected {
        get { return _criticalBackgroundColorUnselected; }
    }

    public Sprite OptionalBackgroundColorSelected {
        get { return _optionalBackgroundColorSelected; }
    }

    public Sprite OptionalBackgroundColorUnselected {
        get { return _optionalBackgroundcolorUnselected; }
    }

    public Color TextColorUnselected {
        get { return _textColorUnselected; }
    }

    public Color TextColorSelected {
        get { return _textColorSelected; }
    }

    public Color CriticalInsideBackgroundColor {
        get { return _criticalInsideBackgroundColor; }
    }

    public Color OptionalInsideBackgroundColor {
        get { return _optionalInsideBackgroundColor; }
    }
}
