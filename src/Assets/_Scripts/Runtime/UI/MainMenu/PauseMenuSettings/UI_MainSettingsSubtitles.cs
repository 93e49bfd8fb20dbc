/*
 * Pause-menu variant of the subtitles toggle that shows the state by activating one of two objects
 * instead of recolouring text. Init sets the state without notifying anyone. ChangeSubtitlesOption
 * turns subtitles on with left and off with right, and it reports and signals a change only when
 * the value actually flips.
 */
using UnityEngine;
using NaughtyAttributes;

public class UI_MainSettingsSubtitles : UI_MainSettingsSelector
{
    [BoxGroup("Subtitle On/Off References")]
    [SerializeField] private GameObject _subtitlesOn;
    [BoxGroup("Subtitle On/Off References")]
    [SerializeField] private GameObject _subtitlesOff;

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
        // Exactly one of the two objects is active at a time.
        _subtitlesOn.SetActive(_showSubtitles);
        _subtitlesOff.SetActive(!_showSubtitles);
    }
}
