/*
 * On/off subtitles setting shown as two texts, white for the active state and black for the other.
 * Left turns subtitles on and right turns them off. ChangeSubtitlesOption returns true and invokes
 * OnSettingChanged only when the value flips.
 */
using UnityEngine;
using TMPro;
using NaughtyAttributes;

public class UI_SettingsSubtitles : UI_SettingsSelector
{
    [BoxGroup("Subtitle On/Off References")]
    [SerializeField] private TextMeshProUGUI _onText;
    [BoxGroup("Subtitle On/Off References")]
    [SerializeField] private TextMeshProUGUI _offText;

    private bool _showSubtitles;

    public bool ShowSubtitles { get { return _showSubtitles; } }

    public System.Action OnSettingChanged;

    public void Init(bool _subtitlesOn)
    {
        _showSubtitles = _subtitlesOn;
        ToggleSubtitleOptions();
    }

    public bool ChangeSubtitlesOption(Vector2 _dir)
    {
        bool _prevSetting = _showSubtitles;
        int _value = 0;
        if (_dir == Vector2.left)
            _value = -1;
        else if (_dir == Vector2.right)
            _value = 1;
        // A press toward the current state, or any direction other than exact left or right,
        // leaves the value unchanged.
        if ((_value == -1 && !_showSubtitles) || (_value == 1 && _showSubtitles))
            _showSubtitles = !_showSubtitles;
        ToggleSubtitleOptions();

        bool _didChange = (_prevSetting != _showSubtitles);
        if (_didChange)
        {
            OnSettingChanged();
        }
        return _didChange;
    }

    protected void ToggleSubtitleOptions()
    {
        _onText.color = _showSubtitles ? Color.white : Color.black;
        _offText.color = _showSubtitles ? Color.black : Color.white;
    }
}
