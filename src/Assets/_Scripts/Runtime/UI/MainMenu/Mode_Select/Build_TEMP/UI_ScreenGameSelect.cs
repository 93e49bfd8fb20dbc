/*
 * Runs the game-select menu screen. Horizontal input on a toggle option confirms it in place,
 * while other moves navigate and refresh the button prompt to match the focused element.
 * Confirming the options button opens the Options screen and moves the player there, the next
 * button goes to _nextScreen, and deselecting pops back one screen. The three prompt sets are
 * localized Accept/LStick pairs that differ only in the Accept label.
 */
using UnityEngine;
using NaughtyAttributes;
using TMPro;

public class UI_ScreenGameSelect : UI_MenuScreen
{
    #region declarations
    [SerializeField]
    ButtonPromptText _buttonPrompt;
    [SerializeField]
    TextMeshProUGUI _promptText;

    [BoxGroup("Button References")]
    [SerializeField]
    UI_InputSelectable _optionsButton;
    [BoxGroup("Button References")]
    [SerializeField]
    UI_InputSelectable _nextButton;
    #endregion

    /// <summary>
    /// Navigates to Options, then sets this player's selection to that screen's StartSelectable so
    /// the player's input lands there.
    /// </summary>
    public void OnPressOptions(int _player)
    {
        string _screen = "Options";
        _screenManager.GotoScreen(_screen, -1f);
        _inputSystem.SetPlayerSelectable(_player, _screenManager.GetNextScreen(_screen).StartSelectable, true);
    }
    public void OnPressNext(int _player)
    {
        if (GlobalSettings.instance.SinglePlayer)
        {
            GlobalSettings.instance.SetSinglePlayer(true);
        }
        _screenManager.GotoScreen(_nextScreen, -1f);
    }

    // Screen related
    protected override void OnPlayerMovedDoubleCheck(int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove)
    {
        // Any non-zero x counts as horizontal, so a diagonal with an x part is treated the same as
        // a pure sideways move.
        bool _horizontalMove = (_dir.x != 0);
        // Horizontal input on anything other than the two buttons is routed to OnPlayerSelected as
        // if confirmed, instead of moving focus.
        if (_selectable && _horizontalMove && _selectable != _optionsButton && _selectable != _nextButton)
            OnPlayerSelected(_player, _selectable, ref _makeSound);
        else
        {
            // Otherwise the base class resolves navigation; the resulting selectable becomes this
            // player's selection and decides which prompt set is shown.
            base.OnPlayerMovedDoubleCheck(_player, _dir, ref _selectable, ref _makeSound, ref _internalMove);
            if (_selectable)
            {
                _inputSystem.SetPlayerSelectable(_player, _selectable, true);
                if (_selectable == _optionsButton)
                    ShowEditSettingsPrompts();
                else if (_selectable == _nextButton)
                    ShowConfirmPrompts();
                else
                    ShowTogglePrompts();
            }
        }
    }
    protected override void OnPlayerSelected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        base.OnPlayerSelected(_player, _selectable, ref _makeSound);
        // Forces the feedback sound regardless of what the base call set.
        _makeSound = true;
        if (_selectable == _optionsButton)
            OnPressOptions(_player);
        else if (_selectable == _nextButton)
            OnPressNext(_player);
    }
    protected override void OnPlayerDeselected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        base.OnPlayerDeselected(_player, _selectable, ref _makeSound);
        // Backing out pops the screen stack and places the player on the revealed screen's
        // StartSelectable.
        _inputSystem.SetPlayerSelectable(_player, _screenManager.PopScreen().StartSelectable, true);
        _makeSound = true;
    }
    public override void Reset()
    {
        // Prompts rely on the localizer, so they are shown only once required assets have loaded.
        if (LoadRequiredAssets.HasLoaded())
            ShowTogglePrompts();
    }

    private void ShowTogglePrompts()
    {
        _buttonPrompt.Show(_promptText, new ButtonPrompt[]
        {
                new ButtonPrompt(PromptType.Accept, Singleton<Localizer>.instance.GetTranslatedKey("LBL_TOGGLE", FontType.KOMTITA, ref _promptText)),
                new ButtonPrompt(PromptType.LStick, Singleton<Localizer>.instance.GetTranslatedKey("LBL_SELECT", FontType.KOMTITA, ref _promptText))
        }
        );
    }
    private void ShowEditSettingsPrompts()
    {
        _buttonPrompt.Show(_promptText, new ButtonPrompt[]
        {
                new ButtonPrompt(PromptType.Accept, Singleton<Localizer>.instance.GetTranslatedKey("LBL_EDIT_SETTINGS", FontType.KOMTITA, ref _promptText)),
                new ButtonPrompt(PromptType.LStick, Singleton<Localizer>.instance.GetTranslatedKey("LBL_SELECT", FontType.KOMTITA, ref _promptText))
        }
        );
    }
    private void ShowConfirmPrompts()
    {
        _buttonPrompt.Show(_promptText, new ButtonPrompt[]
        {
                new ButtonPrompt(PromptType.Accept, Singleton<Localizer>.instance.GetTranslatedKey("LBL_CONFIRM", FontType.KOMTITA, ref _promptText)),
                new ButtonPrompt(PromptType.LStick, Singleton<Localizer>.instance.GetTranslatedKey("LBL_SELECT", FontType.KOMTITA, ref _promptText))
        }
        );
    }
}
