/*
 * Settings row that steps through the languages GlobalSettings reports as supported. Its left and
 * right arrows show only while the row is selected and not at that end of the list. Init must run
 * before CurrentLanguage or ChangeLanguageOption is used, since it loads the array they index.
 */
using System;
using NaughtyAttributes;
using UnityEngine;
using TMPro;

public class UI_MainSettingsLanguage : UI_MainSettingsSelector
{
    [SerializeField]
    private TextMeshProUGUI _currentLanguageText = null;
    [BoxGroup("Subtitle Language References"), SerializeField]
    private GameObject _leftArrow = null;
    [BoxGroup("Subtitle Language References"), SerializeField]
    private LerpTool _leftPressedAnim = null;
    [BoxGroup("Subtitle Language References"), SerializeField]
    private GameObject _rightArrow = null;
    [BoxGroup("Subtitle Language References"), SerializeField]
    private LerpTool _rightPressedAnim = null;

    private LocalizationLanguages[] _currentLanguageArray = null;
    private int _currentLanguage = 0;

    public LocalizationLanguages CurrentLanguage { get { return _currentLanguageArray[_currentLanguage]; } }

    public Action OnSettingChanged;

    /// <summary>
    /// An unsupported language selects index 0. If the array lists the requested language more than
    /// once, the last match wins, because the loop never breaks.
    /// </summary>
    public void Init(LocalizationLanguages _language)
    {
        _currentLanguageArray = GlobalSettings.instance.GetSupportedLanguageArray();
        int index = 0;
        bool supportsLanguage = false;
        foreach (LocalizationLanguages lang in _currentLanguageArray)
        {
            if (lang == _language)
            {
                _currentLanguage = index;
                supportsLanguage = true;
            }
            index++;
        }

        if (!supportsLanguage)
        {
            _currentLanguage = 0;
        }

        UpdateArrows();
    }

    public override void ToggleSelect(bool _selected)
    {
        base.ToggleSelect(_selected);
        UpdateArrows();
    }

    /// <summary>
    /// Only an exact Vector2.left or Vector2.right moves the index, one step at a time and without
    /// wrapping; at index 0 a left input changes nothing and returns false. OnSettingChanged is
    /// invoked only when the selected language actually differs.
    /// </summary>
    public bool ChangeLanguageOption(Vector2 _dir)
    {
        var lastLanguage = _currentLanguageArray[_currentLanguage];

        int dir = 0;
        if (_dir == Vector2.left)
        {
            dir = -1;
        }
        else if (_dir == Vector2.right)
        {
            dir = 1;
        }

        if (dir == -1 && _currentLanguage != 0)
        {
            _leftPressedAnim.Begin();
            _currentLanguage--;
        }
        else if (dir == 1 && _currentLanguage != (_currentLanguageArray.Length - 1))
        {
            _rightPressedAnim.Begin();
            _currentLanguage++;
        }

        UpdateArrows();

        bool changed = (lastLanguage != _currentLanguageArray[_currentLanguage]);
        if (changed)
        {
            OnSettingChanged();
        }

        return changed;
    }

    private void UpdateArrows()
    {
        _leftArrow.SetActive(_isSelected && (_currentLanguage != 0));
        _rightArrow.SetActive(_isSelected && (_currentLanguage != (_currentLanguageArray.Length - 1)));
    }
}
