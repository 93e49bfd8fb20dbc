/*
 * Menu screen whose button prompt shows confirm and select actions, refreshed after every move.
 * Choosing the back option or deselecting pops this screen and gives the player the start
 * selectable of the screen PopScreen returns. Static texts are translated, trimmed and laid out at
 * once.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Rewired;
using Rewired.PlatformSpecific;
using TMPro;
using VALLARIA;
using UnityEngine.EventSystems;
using Rewired.UI;

public class UI_ScreenKeyboard : UI_MenuScreen
{
    [SerializeField]
    private ButtonPromptText _buttonPrompt;

    [SerializeField]
    private TextMeshProUGUI _promptText;

    [NaughtyAttributes.BoxGroup("Other Options")]
    [SerializeField]
    protected UI_MainSettingsButton _backOption;

    public override void Reset()
    {
        ShowConfirmPrompt();
    }

    private void ShowConfirmPrompt()
    {
        _buttonPrompt.Show(
            _promptText,
                new[]
        {
          new ButtonPrompt(PromptType.Accept, Localizer.instance.GetTranslatedKey("LBL_CONFIRM", FontType.KOMTITA, ref _promptText)),
            new ButtonPrompt(PromptType.LStick, Localizer.instance.GetTranslatedKey("LBL_SELECT", FontType.KOMTITA, ref _promptText))
        }
            );
    }

    protected override void OnPlayerMovedDoubleCheck(int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove)
    {
        base.OnPlayerMovedDoubleCheck(_player, _dir, ref _selectable, ref _makeSound, ref _internalMove);

        // Shown again after the base move handling so the prompt stays current for the new
        // selection.
        ShowConfirmPrompt();
    }

    protected override void OnPlayerDeselected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        _backOption.PlayPressedAnim();
        // The _selectable argument is ignored: any deselect leaves the screen with the back
        // animation and return sound.
        _inputSystem.SetPlayerSelectable(_player, _screenManager.PopScreen().StartSelectable, true);
        RCGAudio.instance.PlayOneShot(_inputSystem.SFXReturn, Vector2.zero);
        
    }
    protected override void OnPlayerSelected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        if (_selectable)
        {
            var setting = _selectable.GetComponent<UI_MainSettingsSelector>();

            // Choosing the back option is handled as a deselect and skips base selection.
            if (setting == _backOption)
            {
                OnPlayerDeselected(_player, _selectable, ref _makeSound);
                return;
            }
        }

       
        base.OnPlayerSelected(_player, _selectable, ref _makeSound);
       
    }

    public override void LocalizeStaticTexts()
    {
        for (int i = 0; i < _localizedTexts.Length; ++i)
        {
            if (_localizedTexts[i].TextField != null)
            {
                // The text field goes by ref so the localizer may change it; an empty translation
                // keeps the existing text.
                string translated = Localizer.instance.GetTranslatedKey(_localizedTexts[i].Key, _localizedTexts[i].Font, ref _localizedTexts[i].TextField);
                if (string.IsNullOrEmpty(translated)) {continue;}
                _localizedTexts[i].TextField.text = translated.Trim();
               
    
                {
                    // Rebuilds the text mesh for the new string before the layout pass; an
                    // exception is logged so the remaining texts still update.
                    try
                    {
                        _localizedTexts[i].TextField.ForceMeshUpdate(true);
                    }
                    catch
                    {
                        Debug.Log("Something broke here thanks game");
                    }
                }
                
                // Rebuilds layout now so sizes fit the new text this frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_localizedTexts[i].TextField.rectTransform);
                
            }
        }
    }
}
