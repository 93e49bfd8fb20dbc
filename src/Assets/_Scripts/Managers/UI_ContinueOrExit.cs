/*
 * A two-choice menu read from one Rewired player's vertical stick and Jump button. The choice is
 * held in _continueSelected and read through IsContinueSelected. SetEnable(true) opens the menu on
 * Continue and starts a short input delay. Jump closes it and then runs the callback that was
 * passed in.
 */
using System;
using UnityEngine;
using Rewired;

/// <summary>
/// UI_ContinueOrExit: after every player has died, the last one to die picks Continue (restart the room) or Exit (main menu)
/// </summary>
public class UI_ContinueOrExit : Singleton<UI_ContinueOrExit>
{
    /// <summary>
    /// Seconds of unscaled time ignored after opening, so a press still held from before does not
    /// pick at once.
    /// </summary>
    private const float InputDelay = 0.5f;

    [SerializeField]
    private GameObject _menu;
    [SerializeField]
    private GameObject _continueHighlight;
    [SerializeField]
    private GameObject _exitHighlight;

    private bool _open;
    private bool _continueSelected = true;
    private int _player;
    private int _lastVerticalDir;
    private float _inputDelay;
    private Action _onClosed;

    //////////////////////////////////////////////////////////////////////////////////
    //
    public void SetEnable(bool _enable, Action _onClosedCallback, int _playerID)
    {
        _open = _enable;
        // Closing with null also drops the stored callback.
        _onClosed = _onClosedCallback;
        _player = _playerID;

        if (_enable)
        {
            _continueSelected = true;
            _lastVerticalDir = 0;
            _inputDelay = InputDelay;
            UpdateHighlight();
        }

        if (_menu != null)
        {
            _menu.SetActive(_enable);
        }
    }

    public bool IsContinueSelected()
    {
        return _continueSelected;
    }

    //////////////////////////////////////////////////////////////////////////////////
    //
    private void Update()
    {
        if (!_open)
        {
            return;
        }

        // Unscaled, so the countdown still runs when timeScale is 0.
        _inputDelay -= Time.unscaledDeltaTime;
        if (_inputDelay > 0f)
        {
            return;
        }

        Rewired.Player input = ReInput.players.GetPlayer(_player);

        float vertical = input.GetAxis("MoveVertical");
        int verticalDir = Mathf.Abs(vertical) > 0.3f ? (int)Mathf.Sign(vertical) : 0;
        if (verticalDir != 0 && verticalDir != _lastVerticalDir)
        {
            // Up (+1) picks Continue and down (-1) picks Exit; only the first frame past 0.3
            // counts.
            _continueSelected = verticalDir > 0;
            UpdateHighlight();
        }
        _lastVerticalDir = verticalDir;

        if (input.GetButtonDown("Jump"))
        {
            // Copied first, because SetEnable(false, null, ...) clears _onClosed before the call.
            Action onClosed = _onClosed;
            // Closing does not reset _continueSelected, so the callback can still read the choice.
            SetEnable(false, null, _player);
            if (onClosed != null)
            {
                onClosed();
            }
        }
    }

    private void UpdateHighlight()
    {
        if (_continueHighlight != null)
        {
            _continueHighlight.SetActive(_continueSelected);
        }
        if (_exitHighlight != null)
        {
            _exitHighlight.SetActive(!_continueSelected);
        }
    }
}
