/*
 * Settings row for screen resolution, with a second windowed-mode row reached by vertical input.
 * Init reads the supported resolutions and the current display state through StandaloneDisplay,
 * and remembers the starting index so IsDirty can tell whether anything changed. Left and right
 * step the index, and vertical input switches rows. Leaving the control with pending changes opens
 * a confirm prompt that ConfirmChanges or ResetChanges then settles. No method here applies a
 * resolution to the display.
 */
using System;
using NaughtyAttributes;
using UnityEngine;
using TMPro;

public class UI_MainSettingsResolution : UI_MainSettingsSelector
{
    [SerializeField]
    private TextMeshProUGUI _currentResText = null;
    [BoxGroup("Screen Res References"), SerializeField]
    private GameObject _leftArrow = null;
    [BoxGroup("Screen Res References"), SerializeField]
    private LerpTool _leftPressedAnim = null;
    [BoxGroup("Screen Res References"), SerializeField]
    private GameObject _rightArrow = null;
    [BoxGroup("Screen Res References"), SerializeField]
    private LerpTool _rightPressedAnim = null;
    [BoxGroup("Screen Res References"), SerializeField]
    private GameObject _windowedX = null;
    [BoxGroup("Screen Res References"), SerializeField]
    private GameObject _windowedSelectedText = null;
    [BoxGroup("Screen Res References"), SerializeField]
    private GameObject _windowedSelectedBG = null;
    [BoxGroup("Screen Res References"), SerializeField]
    private GameObject _selectedText = null;
    [BoxGroup("Screen Res References"), SerializeField]
    private GameObject _selectedTextBG = null;
    [BoxGroup("Screen Res References"), SerializeField]
    private LerpTool _showConfirm = null;
    [BoxGroup("Screen Res References"), SerializeField]
    private LerpTool _hideConfirm = null;

    public int CurrentResIndex { get; private set; }
    public bool IsWindowed { get; private set; }
    public bool IsConfirmingApply { get; private set; }
    public bool IsChangingWindowed { get; private set; }

    private int _lastRes = 0;

    /// <summary>
    /// The windowed choice is pending when it equals IsFullScreen, since in sync it would be the
    /// opposite. For example, choosing windowed while the display is still fullscreen compares true
    /// with true.
    /// </summary>
    public bool IsDirty
    {
        get
        {
            if (IsWindowed == StandaloneDisplay.IsFullScreen())
                return true;

            return _lastRes != CurrentResIndex;
        }
    }

    private Resolution[] _supportedResList = null;
    private int _minResIndex = 0;
    private int _maxResIndex = 0;

    public Action OnSettingChanged;

    /// <summary>
    /// If several entries share the current width and height, the last one wins; with no match the
    /// index falls back to 0. _minResIndex stays 0 and _maxResIndex is the last array index.
    /// </summary>
    public void Init()
    {
        _supportedResList = StandaloneDisplay.GetSupportedResolutions();
        Resolution currentRes = StandaloneDisplay.GetCurrentResolution();

        CurrentResIndex = 0;
        for (int i = 0; i < _supportedResList.Length; ++i)
        {
            var res = _supportedResList[i];
            if (res.width == currentRes.width && res.height == currentRes.height)
            {
                CurrentResIndex = i;
            }
        }

        _lastRes = CurrentResIndex;

        _maxResIndex = _supportedResList.Length - 1;

        IsWindowed = !StandaloneDisplay.IsFullScreen();

        UpdateWindowed();

        UpdateSelected();

        SetResText(_supportedResList[CurrentResIndex]);

        ShowConfirmApply(false);
    }

    public override void ToggleSelect(bool _selected)
    {
        base.ToggleSelect(_selected);
        UpdateSelected();
    }

    /// <summary>
    /// Returns false only when vertical input leaves the control with nothing pending; every other
    /// case returns true. While the confirm prompt is up, all input is swallowed.
    /// </summary>
    public bool ChangeResolutionOption(Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound)
    {
        if (IsConfirmingApply)
            return true;

        if (_dir.y != 0.0f)
        {
            _makeSound = true;

            // Down (negative y) on the windowed row, or up on the resolution row, leaves the
            // control, while the opposite direction switches rows. A dirty state blocks leaving
            // and shows the confirm prompt instead.
            if ((_dir.y < 0.0f && IsChangingWindowed) || (_dir.y > 0.0f && !IsChangingWindowed))
            {
                if (IsDirty)
                {
                    ShowConfirmApply(true);
                    return true;
                }
                else
                {
                    return false;
                }
            }

            IsChangingWindowed = !IsChangingWindowed;
            UpdateSelected();

            return true;
        }

        // Horizontal input does nothing on the windowed row; ToggleWindowed is the separate way to
        // flip that flag.
        if (IsChangingWindowed)
            return true;

        int newRes = CurrentResIndex;

        int dir = 0;
        if (_dir.x < 0.0f)
        {
            dir = -1;
        }
        else if (_dir.x > 0.0f)
        {
            dir = 1;
        }

        // Steps stop at the ends rather than wrapping. _makeSound ends up true only if the index
        // moved, so a left input at index 0 leaves it false.
        if (dir == -1 && CurrentResIndex != _minResIndex)
        {
            _leftPressedAnim.Begin();
            CurrentResIndex--;
        }
        else if (dir == 1 && CurrentResIndex != _maxResIndex)
        {
            _rightPressedAnim.Begin();
            CurrentResIndex++;
        }

        UpdateSelected();

        SetResText(_supportedResList[CurrentResIndex]);

        _makeSound = (newRes != CurrentResIndex);
        return true;
    }

    public void ToggleWindowed()
    {
        IsWindowed = !IsWindowed;
        UpdateWindowed();
    }

    /// <summary>
    /// Does nothing if the prompt is already in the requested state. Otherwise it stops the
    /// opposite tween if that tween is still playing before starting the new one, so this method
    /// never leaves both running.
    /// </summary>
    public void ShowConfirmApply(bool _show)
    {
        if (_show == IsConfirmingApply)
            return;

        if (_show && !IsConfirmingApply)
        {
            if (_hideConfirm.IsPlaying) _hideConfirm.End();
            _showConfirm.Begin();
        }
        else
        {
            if (_showConfirm.IsPlaying) _showConfirm.End();
            _hideConfirm.Begin();
        }

        IsConfirmingApply = _show;
    }

    /// <summary>
    /// Makes the current index the new baseline, so IsDirty then depends only on the windowed flag.
    /// </summary>
    public void ConfirmChanges()
    {
        _lastRes = CurrentResIndex;
        ShowConfirmApply(false);
        OnSettingChanged();
    }

    /// <summary>
    /// Re-reads the display, which discards the pending index and windowed choice, and hides the
    /// prompt.
    /// </summary>
    public void ResetChanges()
    {
        Init();
    }

    private void UpdateWindowed()
    {
        _windowedX.SetActive(IsWindowed);
    }

    private void SetResText(Resolution _res)
    {
        _currentResText.text = string.Format("{0} x {1}", _res.width, _res.height);
    }

    private void UpdateSelected()
    {
        _leftArrow.SetActive(_isSelected && !IsChangingWindowed && (CurrentResIndex != _minResIndex));
        _rightArrow.SetActive(_isSelected && !IsChangingWindowed && (CurrentResIndex != _maxResIndex));
        _windowedSelectedText.SetActive(_isSelected && IsChangingWindowed);
        _windowedSelectedBG.SetActive(_isSelected && IsChangingWindowed);
        _selectedText.SetActive(_isSelected && !IsChangingWindowed);
        _selectedTextBG.SetActive(_isSelected && !IsChangingWindowed);
    }

    /// <summary>
    /// Each time the row is enabled, the cursor starts on the resolution row.
    /// </summary>
    private void OnEnable()
    {
        IsChangingWindowed = false;
    }
}
