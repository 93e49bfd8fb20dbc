/*
 * Displays one mode-select option as a row of choices where only the choice at the selected index
 * is active, with a localized label. The index comes from UI_GameSelectData.GetOptionsCurrentType
 * for the watched option, cast to int, so First shows choice 0 and Second shows choice 1.
 * ToggleOption re-reads the value and shows the new choice with its intro, while ResetOption and
 * hover changes show it without transitions.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
public class UI_ModeSelectOption : MonoBehaviour
{
    [BoxGroup("Super References")]
    [SerializeField]
    protected UI_GameSelectData _gameSelectData;
    [BoxGroup("Super References")]
    [SerializeField]
    protected UI_GameSelectData.Option _optionToWatch;
    [BoxGroup("Super References")]
    [SerializeField]
    protected bool _usesPersistentData;

    [SerializeField]
    protected string OptionALoc;
    [SerializeField]
    protected string OptionBLoc;

    [SerializeField]
    protected TextMeshProUGUI OptionText;

    [SerializeField]
    protected UI_ModeSelectChoice[] _choiceOptions;

    [SerializeField]
    protected Graphic[] _selectedGraphics;

    private Color _selectedColor = new Color(1f, 1f, 1f);
    /// <summary>
    /// Grey applied to graphics when the option is not hovered; the label instead keeps its colour
    /// and drops its alpha to the same 0.498.
    /// </summary>
    private Color _unselectedColor = new Color(0.498f, 0.498f, 0.498f);

    public void ToggleHover(bool _enabled)
    {
        // Re-syncs the shown choice with the stored setting before the hover state is applied to
        // the choices.
        ResetOption();
        if (_selectedGraphics != null)
        {
            for (int i = 0; i < _selectedGraphics.Length; ++i)
            {
                _selectedGraphics[i].color = _enabled ? _selectedColor : _unselectedColor;
            }
        }
        if (_choiceOptions != null)
        {
            for (int i = 0; i < _choiceOptions.Length; ++i)
            {
                _choiceOptions[i].SetHovered(_enabled);
            }
        }
        if (OptionText)
            OptionText.color = new Color(OptionText.color.r, OptionText.color.g, OptionText.color.b, _enabled ? 1f : 0.498f);
    }

    public void ToggleOption()
    {
        SelectOption((int)_gameSelectData.GetOptionsCurrentType(_optionToWatch), false);
    }
    public void ResetOption()
    {
        SelectOption((int)_gameSelectData.GetOptionsCurrentType(_optionToWatch), true);
    }

    public void SelectOption(int _selectedIndex, bool _ignoreTransitions)
    {
        if (_choiceOptions != null)
        {
            for (int i = 0; i < _choiceOptions.Length; ++i)
            {
                _choiceOptions[i].Show(i == _selectedIndex, _ignoreTransitions);
            }
        }
        // Skips the label until required assets have loaded; after that, index 0 takes OptionALoc
        // and any other index takes OptionBLoc, upper-cased.
        if (LoadRequiredAssets.HasLoaded())
            OptionText.text = Singleton<Localizer>.instance.GetTranslatedKey((_selectedIndex == 0) ? OptionALoc : OptionBLoc, FontType.OdinRounded, ref OptionText).ToUpper();
    }


    protected void OnEnable()
    {
        if(_usesPersistentData)
            ResetOption();
    }
    protected void Start()
    {
        if (_usesPersistentData)
            ResetOption();
    }
}
