/*
 * Lets the player step through the supported languages from GlobalSettings with left and right,
 * without wrapping. Init finds the given language in that array, falling back to index 0 if it is
 * absent. An arrow shows only while the selector is selected and a further step exists in its
 * direction. ChangeLanguageOption plays the matching press animation, moves the index, and fires
 * OnSettingChanged only when the language differs.
 */
using UnityEngine;
using TMPro;
using NaughtyAttributes;

public class UI_SettingsLanguage : UI_SettingsSelector
{
    [BoxGroup("Subtitle Language References")]
    [SerializeField] private GameObject _leftArrow;
    [BoxGroup("Subtitle Language References")]
    [SerializeField] private LerpTool _leftPressedAnim;
    [BoxGroup("Subtitle Language References")]
    [SerializeField] private GameObject _rightArrow;
    [BoxGroup("Subtitle Language References")]
    [SerializeField] private LerpTool _rightPressedAnim;

    private LocalizationLanguages[] _currentLanguageArray;
    private int _currentLanguage;

    public LocalizationLanguages CurrentLanguage { get { return _currentLanguageArray[_currentLanguage]; } }

    public System.Action OnSettingChanged;

    public void Init(LocalizationLanguages _language)
    {
        _currentLanguageArray = GlobalSettings.instance.GetSupportedLanguageArray();
        bool _foundLanguage = false;
        // The loop has no break, so if the language appears more than once the last match wins.
        for (int i = 0; i < _currentLanguageArray.Length; ++i)
        {
            if (_currentLanguageArray[i] == _language)
            {
                _currentLanguage = i;
                _foundLanguage = true;
            }
        }
        if (!_foundLanguage)
            _currentLanguage = 0;
        UpdateArrows();
    }

    public override void ToggleSelect(bool _selected)
    {
        base.ToggleSelect(_selected);
        UpdateArrows();
    }

    public bool ChangeLanguageOption(Vector2 _dir)
    {
        LocalizationLanguages _prevSetting = _currentLanguageArray[_currentLanguage];
        int _value = 0;
        if (_dir == Vector2.left)
            _value = -1;
        else if (_dir == Vector2.right)
            _value = 1;
        // A left press at index 0, or a right press at the last index, does nothing, which keeps
        // the index in range; with three languages, right from index 2 stays at 2.
        if ((_value == -1 && _currentLanguage != 0))
        {
            _leftPressedAnim.Begin();
            --_currentLanguage;
        }
        else if ((_value == 1 && _currentLanguage != _currentLanguageArray.Length - 1))
        {
            _rightPressedAnim.Begin();
            ++_currentLanguage;
        }
        UpdateArrows();

        bool _didChange = (_prevSetting != _currentLanguageArray[_currentLanguage]);
        if (_didChange)
        {
            OnSettingChanged();
        }
        return _didChange;
    }

    private void UpdateArrows()
    {
        _leftArrow.SetActive(_isSelected && _currentLanguage != 0);
        _rightArrow.SetActive(_isSelected && _currentLanguage != _currentLanguageArray.Length - 1);
    }
}
