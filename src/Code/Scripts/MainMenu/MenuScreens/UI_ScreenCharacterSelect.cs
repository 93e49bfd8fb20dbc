using System;
using System.Collections.Generic;
using DG.Tweening;
using NaughtyAttributes;
using VALLARIA;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using FMODUnity;

public class UI_ScreenCharacterSelect : UI_MenuScreen
{
    #region Outside_Variables

    public string UIScene;

    #endregion

    #region Variables

    [SerializeField]
    private ButtonPromptText _buttonPrompt;
    [SerializeField]
    private TextMeshProUGUI _promptText;

    [BoxGroup("Outside References")]
    [SerializeField]
    private LerpTool FlashAnim;

    [BoxGroup("Char Select SFX")]
    [SerializeField, EventRef]
    private string _readyPlayerOneAudioEvent = null;

    [BoxGroup("Char Select SFX")]
    [SerializeField, EventRef]
    private string _readyPlayerAllAudioEvent = null;

    [BoxGroup("Char Select SFX")]
    [SerializeField, EventRef]
    private string _joinAudioEvent = null;

    #endregion

    #region ProtectedVariables

    private UI_CharacterSelectOption[] _characterDisplays;

    private int[] _hoveredCharacterByPlayer;
    private int[] _selectedCharacterByPlayer;

    private const int _maxPlayerCount = 2;

    #endregion

    #region Functions

    public override void Reset()
    {
        base.Reset();

        _inputSystem = _screenManager.InputSystem;
        _startSelectable = null;

        _characterDisplays = new UI_CharacterSelectOption[_selectables.Count];

        _hoveredCharacterByPlayer = new int[_maxPlayerCount];
        _selectedCharacterByPlayer = new int[_maxPlayerCount];

        for (int i = 0; i < _maxPlayerCount; ++i)
        {
            _selectedCharacterByPlayer[i] = -1;
        }

        bool multiIsUnlocked = EventManager.instance != null && EventManager.instance.GetHasBeatenGameTimes() >= 1;

        UI_InputSelectable prevSelectable = null;
        for (int i = 0; i < _selectables.Count; ++i)
        {
            UI_InputSelectable newSelectable = _selectables[i];

            UI_CharacterSelectOption _char = newSelectable.transform.parent.GetComponent<UI_CharacterSelectOption>();
            _characterDisplays[i] = _char;

            bool showSelectable = true;

            if (_char.Character == PlayerCharacters.Kunio || _char.Character == PlayerCharacters.Riki)
            {
                showSelectable = multiIsUnlocked;
            }

            _char.gameObject.SetActive(showSelectable);

            if (showSelectable)
            {
                newSelectable.Navigation.Left = prevSelectable;
                if (prevSelectable)
                    prevSelectable.Navigation.Right = newSelectable;

                prevSelectable = _selectables[i];
                if (_startSelectable == null)
                {
                    _startSelectable = newSelectable;
                    for (int j = 0; j < _hoveredCharacterByPlayer.Length; ++j)
                    {
                        _hoveredCharacterByPlayer[j] = i;
                    }
                }
            }
            else
            {
                newSelectable.Navigation.Left = null;
                newSelectable.Navigation.Right = null;

                if (prevSelectable)
                {
                    prevSelectable.Navigation.Right = null;
                }
            }
        }

        bool isSinglePlayer = GlobalSettings.instance != null ? GlobalSettings.instance.SinglePlayer : true;

        for (int i = 0; i < _characterDisplays.Length; ++i)
        {
            UI_CharacterSelectOption character = _characterDisplays[i];

            character.TogglePlay2Display(!isSinglePlayer);

            for (int playerIndex = 0; playerIndex < _hoveredCharacterByPlayer.Length; ++playerIndex)
            {
                _characterDisplays[i].OnDeselect(playerIndex);
                if (_hoveredCharacterByPlayer[playerIndex] == i)
                {
                    if (playerIndex == 0 || !isSinglePlayer)
                    {
                        character.OnHover(playerIndex);
                    }
                    else
                    {
                        character.OnUnhover(playerIndex);
                    }
                }
                else
                {
                    character.OnUnhover(playerIndex);
                }
            }
        }

        if (LoadRequiredAssets.HasLoaded())
        {
            UpdateButtonPrompts();
        }

        // Both pads start on the first girl, where _hoveredCharacterByPlayer puts them.
        _inputSystem.SetPlayerSelectable(0, _startSelectable, true);
    }

    public void OnConfirm(bool _confirm)
    {

        if (_confirm)
        {
            PlayerCharacters player0character = GlobalSettings.instance.Player0Character;
            PlayerCharacters player1character = GlobalSettings.instance.Player1Character;


            if (GlobalSettings.instance.SinglePlayer)
            {
                player1character = GlobalSettings.instance.GetSinglePlayerPartner(player0character);
                GlobalSettings.instance.SetPlayerCharacter(1,player1character);

            }


            for (int i = 0; i < 4; i++)
            {
                PlayerGlobalInventory.instance.InitSelectedPlayerInventory((PlayerCharacters)i);
                VALLARIA.PlayerAttributes.Instance.InitPlayerCharacter(0, (PlayerCharacters)i);
            }

            MapDataManager.Instance.ResetMapData(PersistentData.Instance.SeenScenes.ToArray());

            PlayerManager.TriggerBattleStartSequence(0.1f, 2f);
            SceneLoader.instance.SetActiveRCGScene("LoadFromSave");
            SceneLoader.instance.LoadActiveScene(-1f, false);
            GameState.CurrentState = GameStates.Playing;
            MusicManager.instance.SwitchLevelMusic("null", 1f);
            RCGAudio.instance.PlayOneShot(_readyPlayerAllAudioEvent);

        }
        else
        {
            Reset();
            for (int i = 0; i < _maxPlayerCount; ++i)
            {
                _inputSystem.SetPlayerSelectable(i, _startSelectable);
            }
        }
    }

    protected override void OnPlayerSelected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        if (GlobalSettings.instance.SinglePlayer && _player == 1)
        {
            GlobalSettings.instance.SetSinglePlayer(false);
            for (int j = 0; j < _characterDisplays.Length; ++j)
            {
                UI_CharacterSelectOption character = _characterDisplays[j];

                character.TogglePlay2Display(true);

                for (int playerIndex = 0; playerIndex < _hoveredCharacterByPlayer.Length; ++playerIndex)
                {
                    _characterDisplays[j].OnDeselect(playerIndex);
                    if (_hoveredCharacterByPlayer[playerIndex] == j)
                    {
                        if (playerIndex == 0)
                        {
                            character.OnHover(playerIndex);
                        }
                        else
                        {
                            character.OnHover(playerIndex);
                        }
                    }
                    else
                    {
                        character.OnUnhover(playerIndex);
                    }
                }
            }

            _makeSound = true;

            return;
        }

        int selectableIndex = GetSelectableIndex(_selectable);

        if (InputsDenied(_player))
        {
            if (GlobalSettings.instance.SinglePlayer)
            {
                GlobalSettings.instance.SetSinglePlayer(false);
                GlobalSettings.instance.OnSettingsChanged();
                _hoveredCharacterByPlayer[_player] = selectableIndex;
                for (int i = 0; i < _characterDisplays.Length; ++i)
                {
                    if (i == selectableIndex)
                    {
                        _characterDisplays[i].OnHover(_player);
                    }
                    else
                    {
                        _characterDisplays[i].OnUnhover(_player);
                    }
                }

                UpdateMultiplayer();
                UpdateButtonPrompts();

                RCGAudio.instance.PlayOneShot(_joinAudioEvent);
            }

            return;
        }

        if (!GlobalSettings.instance.SinglePlayer)
        {
            for (int i = 0; i < _selectedCharacterByPlayer.Length; ++i)
            {
                if (_selectedCharacterByPlayer[i] == selectableIndex)
                {
                    return;
                }
            }
        }

        _characterDisplays[selectableIndex].OnSelect(_player);
        _selectedCharacterByPlayer[_player] = selectableIndex;
        GlobalSettings.instance.SetPlayerCharacter(_player, _characterDisplays[selectableIndex].Character);

        FlashAnim.Begin();

        if (!CheckAllPlayersReady())
        {
            RCGAudio.instance.PlayOneShot(_readyPlayerOneAudioEvent);
            return;        
        }

        OnConfirm(true);

		Dictionary<string, object> segmentation = new Dictionary<string, object>() {
			{ "PlayerId", _player },
			{ "Character", _characterDisplays [selectableIndex].Character },
			{ "newgameplus", PersistentData.Instance.IsNewGamePlus }
        };

        RCGAnalytics.instance.Event("CharacterSelect" ,segmentation);
    }

    protected override void OnPlayerDeselected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        if (InputsDenied(_player)) { return; }

        if (GlobalSettings.instance.SinglePlayer && _player == 1) { _makeSound = false; return; }

        if (_selectedCharacterByPlayer[_player] != -1)
        {
            int selectableIndex = GetSelectableIndex(_selectable);
            _characterDisplays[selectableIndex].OnDeselect(_player);
            _selectedCharacterByPlayer[_player] = -1;
            _makeSound = true;
        }
        else if (_player != 0 && !GlobalSettings.instance.SinglePlayer)
        {
            GlobalSettings.instance.SetSinglePlayer(true);
            GlobalSettings.instance.OnSettingsChanged();
            int selectableIndex = GetSelectableIndex(_selectable);
            _characterDisplays[selectableIndex].OnUnhover(_player);
            UpdateButtonPrompts();
        }
        else
        {
            _inputSystem.SetPlayerSelectable(_player, _screenManager.PopScreen().StartSelectable);
            _makeSound = true;
        }
    }

    protected override void OnPlayerMovedDoubleCheck(int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove)
    {
        if (InputsDenied(_player)) { return; }

        if (_selectedCharacterByPlayer[_player] != -1) { return; }

        base.OnPlayerMovedDoubleCheck(_player, _dir, ref _selectable, ref _makeSound, ref _internalMove);
    }

    protected override void OnPlayerMoved(int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove)
    {
        if (InputsDenied(_player)) { return; }

        if (_selectedCharacterByPlayer[_player] != -1) { return; }

        base.OnPlayerMoved(_player, _dir, ref _selectable, ref _makeSound, ref _internalMove);

        if (_selectable)
        {
            int selectableIndex = GetSelectableIndex(_selectable);
            _hoveredCharacterByPlayer[_player] = selectableIndex;
            for (int i = 0; i < _characterDisplays.Length; ++i)
            {
                if (i == selectableIndex)
                {
                    _characterDisplays[i].OnHover(_player);
                }
                else
                {
                    _characterDisplays[i].OnUnhover(_player);
                }
            }

            _makeSound = true;
            _internalMove = false;
        }
    }

    #endregion

    #region ProtectedFunctions

    protected bool InputsDenied(int _player)
    {
        return GlobalSettings.instance.SinglePlayer && _player != 0;
    }

    private bool CheckAllPlayersReady()
    {
        int requiredPlayer = GlobalSettings.instance.SinglePlayer ? 1 : 2;
        for (int i = 0; i < _selectedCharacterByPlayer.Length; ++i)
        {
            if (_selectedCharacterByPlayer[i] != -1)
            {
                --requiredPlayer;
            }
        }

        return requiredPlayer <= 0;
    }

    private void UpdateMultiplayer()
    {
        bool isMultiplayer = GlobalSettings.instance != null ? !GlobalSettings.instance.SinglePlayer : false;
        for (int i = 0; i < _characterDisplays.Length; ++i)
        {
            _characterDisplays[i].TogglePlay2Display(isMultiplayer);
        }
    }

    private void UpdateHovered()
    {
        bool isMultiplayer = GlobalSettings.instance != null ? !GlobalSettings.instance.SinglePlayer : false;
        for (int i = 0; i < _characterDisplays.Length; ++i)
        {
            UI_CharacterSelectOption character = _characterDisplays[i];
            for (int playerIndex = 0; playerIndex < _hoveredCharacterByPlayer.Length; ++playerIndex)
            {
                if (_hoveredCharacterByPlayer[playerIndex] == i)
                {
                    if (playerIndex == 0 || isMultiplayer)
                    {
                        character.OnHover(playerIndex);
                    }
                    else
                    {
                        character.OnUnhover(playerIndex);
                    }
                }
                else
                {
                    character.OnUnhover(playerIndex);
                }
            }
        }
    }

    private void UpdateButtonPrompts()
    {
        bool isMultiplayerActive = GlobalSettings.instance != null ? !GlobalSettings.instance.SinglePlayer : false;

        if (isMultiplayerActive)
        {
            _buttonPrompt.Show(_promptText, new ButtonPrompt[] {
                new ButtonPrompt(PromptType.Accept, Localizer.instance.GetTranslatedKey("LBL_CONFIRM_CHARACTER_OR_JOIN", FontType.KOMTITA,  ref _promptText)),
                new ButtonPrompt(PromptType.Cancel, Localizer.instance.GetTranslatedKey("LBL_BACK", FontType.KOMTITA,  ref _promptText)),
                new ButtonPrompt(PromptType.LStick, Localizer.instance.GetTranslatedKey("LBL_SELECT", FontType.KOMTITA,  ref _promptText)) });
        }
        else
        {
            _buttonPrompt.Show(_promptText, new ButtonPrompt[] {
                new ButtonPrompt(PromptType.Accept, Localizer.instance.GetTranslatedKey("LBL_CONFIRM_CHARACTER_OR_JOIN", FontType.KOMTITA,  ref _promptText)),
                new ButtonPrompt(PromptType.LStick, Localizer.instance.GetTranslatedKey("LBL_SELECT", FontType.KOMTITA,  ref _promptText)) });
        }
    }

    #endregion

}
