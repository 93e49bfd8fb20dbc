/*
 * Drives a save-slot menu. Moving highlights a slot and records its index. Selecting loads that
 * slot into persistent data, then either opens a new-game-plus confirm or moves to the next
 * screen. The right trigger opens a delete confirm for a slot that has a save scene. While an
 * overlay is held in _currentConfirm, moves and selections go to it instead of the slot list, and
 * backing out closes it. Slot displays are refreshed by switching the persistent-data slot to each
 * index in turn and then restoring the original.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using NaughtyAttributes;
using TMPro;

public class UI_ScreenFileSelect : UI_MenuScreen
{
    [SerializeField]
    private ButtonPromptText _buttonPrompt;
    [SerializeField]
    private TextMeshProUGUI _promptText;

    [BoxGroup("Confirm Overlays"), SerializeField]
    private UI_Confirm _confirmDelete;
    [BoxGroup("Confirm Overlays"), SerializeField]
    private UI_Confirm _confirmNewGame;

    [SerializeField]
    private UI_FileSelectOption[] _fileSelectOptions;

    [BoxGroup("Completion Refs"), SerializeField]
    private Data_FileSelect _completionData;

    /// <summary>
    /// The open confirm overlay, either _confirmDelete or _confirmNewGame, or null when the slot
    /// list has focus; it decides how moves, selections and back presses are routed.
    /// </summary>
    private UI_Confirm _currentConfirm;

    [FMODUnity.EventRef, SerializeField]
    private string _MenuMusicEventFMOD = "event:/Music/menu01";

    /// <summary>
    /// Index into _fileSelectOptions of the highlighted slot; the prompt and trigger code index
    /// that array with it, so it must stay below its length.
    /// </summary>
    private int _currentSlot;

    /// <summary>
    /// Cleared by CoStopInput for 0.25 seconds after each accepted select or back, so further
    /// presses in that window are dropped silently.
    /// </summary>
    private bool _canReceiveInput = true;

    /// <summary>
    /// Static, so one value is shared by every instance; flipped from the inspector button below.
    /// </summary>
    public static bool ShowDebugInfo { get; private set; }

    [ButtonAttribute(null)]
    public void ToggleShowDebugInfo ()
    {
        ShowDebugInfo = !ShowDebugInfo;
        // Redraws every slot display after the flag changes.
        UpdateFileSelectOptions();
    }
    
    protected override void OnPlayerMovedDoubleCheck(int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove)
    {
        // While an overlay is open, movement only changes its hovered option; the slot index and
        // prompts stay as they are.
        if(_currentConfirm)
        {
            _makeSound = _currentConfirm.CheckConfirmMove(_player, _dir);
        }
        else
        {
            base.OnPlayerMovedDoubleCheck(_player, _dir, ref _selectable, ref _makeSound, ref _internalMove);

            if(_selectable)
            {
                _inputSystem.SetPlayerSelectable(_player, _selectable);
                if(_selectable.transform.parent)
                {
                    // The slot is found by matching the selectable's parent against the array; if
                    // no entry matches, _currentSlot keeps its previous value.
                    UI_FileSelectOption option = _selectable.transform.parent.GetComponent<UI_FileSelectOption>();
                    for (int i = 0; i < _fileSelectOptions.Length; i++)
                    {
                        if(_fileSelectOptions[i] == option)
                        {
                            _currentSlot = i;
                            break;
                        }
                    }
                }
                _makeSound = true;
            }

            // Prompts are redrawn even when no new selectable was found, so the delete hint always
            // matches the current slot.
            ShowFilePrompts();
        }
    }

    protected override void OnPlayerSelected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        if(_canReceiveInput == false)
        {
            _makeSound = false;
            return;
        }

        // The lock starts before branching, so it covers overlay answers and slot picks alike.
        StartCoroutine(CoStopInput());

        if (_currentConfirm)
        {
            // Delete overlay: yes deletes the current slot, no closes the overlay.
            if(_currentConfirm == _confirmDelete)
            {
                bool yes_selected = _currentConfirm.CheckConfirmSelect(_player);
                if(yes_selected)
                {
                    DeleteFile();
                    _makeSound = true;
                }
                else
                {
                    CloseConfirm();
                    _makeSound = true;
                }
            }
            else if (_currentConfirm == _confirmNewGame)
            {
                // New-game overlay: yes starts new game plus on this slot; no reloads the slot and
                // leaves as a normal load.
                bool yes_selected = _currentConfirm.CheckConfirmSelect(_player);
                if(yes_selected)
                {
                    StartNewGamePlus(_player, _currentSlot);
                }
                else
                {
                    SetCurrentFileSlot(_currentSlot);
                    GoToNextScreen(_player);
                }

                _makeSound = true;
            }
        }
        else
        {
            base.OnPlayerSelected(_player, _selectable, ref _makeSound);

            // May open the new-game overlay instead of leaving the screen.
            OnFileChosen(_player, _currentSlot);
            _makeSound = true;

            // Sent after OnFileChosen, so the completion ratio is read once the chosen slot has
            // been loaded.
            Dictionary<string, object> analyticsData = new Dictionary<string, object>
            {
                { "CurrentSlot", _currentSlot },
                { "PercentageComplete", _completionData.GetTotalCompletionRatio() }
            };

            Singleton<RCGAnalytics>.instance.Event("SaveSlotSelect", analyticsData);
        }
    }

    protected override void OnPlayerDeselected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {
        if (_canReceiveInput == false)
        {
            _makeSound = false;
            return;
        }

        StartCoroutine(CoStopInput());

        // With an overlay open, back only closes it; otherwise this screen is popped and the
        // player is placed on the returned screen's start selectable.
        if (_currentConfirm)
        {
            CloseConfirm();
            _makeSound = true;
        }
        else
        {
            base.OnPlayerDeselected(_player, _selectable, ref _makeSound);
            _inputSystem.SetPlayerSelectable(_player, _screenManager.PopScreen().StartSelectable);
            _makeSound = true;
        }
    }

    /// <summary>
    /// Unity stops this coroutine if the object is deactivated mid-wait; Reset sets the flag back
    /// to true regardless.
    /// </summary>
    private IEnumerator CoStopInput()
    {
        _canReceiveInput = false;
        yield return new WaitForSeconds(0.25f);
        _canReceiveInput = true;
    }

    public override void Reset()
    {
        _canReceiveInput = true;
        _currentSlot = 0;

        // Slot displays and prompts are only built once LoadRequiredAssets reports loaded.
        if (LoadRequiredAssets.HasLoaded())
        {
            UpdateFileSelectOptions();
        }

        if(GlobalSettings.instance)
        {
            // This will set sound and voice volumes
            GlobalSettings.instance.SyncWithPersistentData();
        }        

        if (MusicManager.instance)
        {
            MusicManager.instance.SwitchLevelMusic(_MenuMusicEventFMOD, 0);
        }

        if (LoadRequiredAssets.HasLoaded())
        {
            ShowFilePrompts();
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Trigger handlers are attached only while the screen is enabled and removed in OnDisable
        // so they are not attached twice.
        _inputSystem.OnPlayerHitTriggerLeft += OnPlayerHitTriggerLeft;
        _inputSystem.OnPlayerHitTriggerRight += OnPlayerHitTriggerRight;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        _inputSystem.OnPlayerHitTriggerLeft -= OnPlayerHitTriggerLeft;
        _inputSystem.OnPlayerHitTriggerRight -= OnPlayerHitTriggerRight;
    }

    private void Update()
    {
    }


    public void CloseConfirm()
    {
        // Does nothing when no overlay is open; file prompts replace the overlay prompts before
        // the reference is cleared.
        if (_currentConfirm)
        {
            _currentConfirm.gameObject.SetActive(false);
            ShowFilePrompts();
            _currentConfirm = null;
        }
    }

    public void SetCurrentFileSlot(int _slot, bool _changeLanguageSetting = true)
    {
        // Need to set this before syncing with persistent data...
        PersistentData.Instance.SetCurrentFileSlot(_slot);

        GlobalSettings.instance.SetVolumes(PersistentData.Instance.MusicVolume, PersistentData.Instance.SoundVolume, PersistentData.Instance.VoiceVolume);
        
        if (_changeLanguageSetting)
        {
            GlobalSettings.instance.SetSubtitleLanguage(PersistentData.Instance.SubtitleLanguage);
            GlobalSettings.instance.SetVOLanguage(PersistentData.Instance.SubtitleLanguage);
        }

        Singleton<Localizer>.instance.OnRelocalize();

        if (PlayerGlobalInventory.instance)
            PlayerGlobalInventory.instance.InitFileSpecificData();

        if (EventManager.instance)
            EventManager.instance.LoadAllPreviouslyExecutedEvents();

        RCG_Moments.LoadMomentsFromSave();
    }

    private void UpdateFileSelectOptions()
    {
        // The loop below changes the active slot once per option, so the slot is saved here. For
        // example, with three options and slot 1 active, slots 0, 1 and 2 are loaded without
        // language changes, then slot 1 again with them.
        int current_slot = PersistentData.Instance.CurrentFileSlot;

        for (int i = 0; i < _fileSelectOptions.Length; i++)
        {
            // Update data
            SetCurrentFileSlot(i, false);

            // Set info in stats
            UI_FileSelectOption option = _fileSelectOptions[i];
            // The option reads whichever slot was just loaded.
            option.SetToCurrentFile();
        }

        // Reset current slot after due diligence.
        SetCurrentFileSlot(current_slot);
    }

    private void OnPlayerHitTriggerLeft(int _player, ref bool _makeSound)
    {
    }

    private void OnPlayerHitTriggerRight(int _player, ref bool _makeSound)
    {
        // Delete is only offered when no overlay is open and the slot has a non-empty SaveScene,
        // the same test ShowFilePrompts uses for the delete prompt.
        if(_currentConfirm == false && string.IsNullOrEmpty(_fileSelectOptions[_currentSlot].SaveScene) == false)
        {
            _currentConfirm = _confirmDelete;
            _confirmDelete.gameObject.SetActive(true);
            _confirmDelete.SetHoveredOption(_player, _confirmDelete.StartOption);
            ShowConfirmPrompts();

            _makeSound = true;
        }
        else
        {
            _makeSound = false;
        }
    }

    private void DeleteFile()
    {
        // The slot is reloaded after deletion so runtime data matches the emptied file before
        // everything is saved and the displays are redrawn.
        PersistentData.Instance.DeleteFileSlot(_currentSlot);
        SetCurrentFileSlot(_currentSlot);
        PersistentData.Instance.SaveAll();
        UpdateFileSelectOptions();
    }

    private void StartNewGamePlus(int _player, int _file)
    {
        // The slot is loaded first so the clear and the flags below apply to it;
        // ShowNewGameOptions is turned off so this slot does not offer the overlay again.
        SetCurrentFileSlot(_file);
        PersistentData.Instance.ClearDataForNewGamePlus();
        PersistentData.Instance.SetNewGamePlus(true);
        PersistentData.Instance.SetShowNewGameOptions(false);

        // Registered before SaveAll so the displays are redrawn after the save; the callback
        // removes itself.
        PersistentData.Instance.RegisterPostSaveAction(RefreshFileSelectScreen);

        PersistentData.Instance.SaveAll();

        GoToNextScreen(_player);
    }

    // Fires after the current run's data has been reset. Get rid of any dirty data.
    private void RefreshFileSelectScreen()
    {
        UpdateFileSelectOptions();

        if (PersistentData.HasInstance)
        {
            // Deregisters itself so one registration triggers one refresh.
            PersistentData.Instance.DeregisterPostSaveAction(RefreshFileSelectScreen);
        }
    }

    private void OnFileChosen(int _player, int _file)
    {
        SetCurrentFileSlot(_file);

        // Read after loading the slot, so the flag belongs to the chosen file.
        if(PersistentData.Instance.ShowNewGameOptions)
        {
            _currentConfirm = _confirmNewGame;
            _confirmNewGame.gameObject.SetActive(true);
            _confirmNewGame.SetHoveredOption(_player, _confirmNewGame.StartOption);
            ShowConfirmPrompts();
        }
        else
        {
            GoToNextScreen(_player);
        }
    }

    /// <summary>
    /// Switch to the next screen and make sure the new screen knows where
    /// the player last stopped.
    /// </summary>
    /// <param name="_player"></param>
    private void GoToNextScreen(int _player)
    {
        _screenManager.GotoScreen(_nextScreen);
        // The start selectable comes from _nextScreen, the screen just navigated to.
        _inputSystem.SetPlayerSelectable(_player, _screenManager.GetNextScreen(_nextScreen).StartSelectable);
    }

    private void ShowFilePrompts()
    {
        // Slots without a save scene get no delete prompt, matching the right-trigger check.
        if (string.IsNullOrEmpty(_fileSelectOptions[_currentSlot].SaveScene))
            _buttonPrompt.Show(_promptText, new ButtonPrompt(PromptType.Accept, Singleton<Localizer>.instance.GetTranslatedKey("LBL_LOAD", FontType.KOMTITA, ref _promptText)), new ButtonPrompt(PromptType.LStick, Singleton<Localizer>.instance.GetTranslatedKey("LBL_SELECT", FontType.KOMTITA, ref _promptText)));
        else
            _buttonPrompt.Show(_promptText, new ButtonPrompt(PromptType.Accept, Singleton<Localizer>.instance.GetTranslatedKey("LBL_LOAD", FontType.KOMTITA, ref _promptText)), new ButtonPrompt(PromptType.RTrigger, Singleton<Localizer>.instance.GetTranslatedKey("LBL_DELETE", FontType.KOMTITA, ref _promptText)), new ButtonPrompt(PromptType.LStick, Singleton<Localizer>.instance.GetTranslatedKey("LBL_SELECT", FontType.KOMTITA, ref _promptText)));
    }

    private void ShowConfirmPrompts()
    {
        // The same accept, back and select prompts are shown for both overlays.
        _buttonPrompt.Show(_promptText, new ButtonPrompt(PromptType.Accept, Singleton<Localizer>.instance.GetTranslatedKey("LBL_CONFIRM", FontType.KOMTITA, ref _promptText)), new ButtonPrompt(PromptType.Cancel, Singleton<Localizer>.instance.GetTranslatedKey("LBL_BACK", FontType.KOMTITA, ref _promptText)), new ButtonPrompt(PromptType.LStick, Singleton<Localizer>.instance.GetTranslatedKey("LBL_SELECT", FontType.KOMTITA, ref _promptText)));
    }
}
