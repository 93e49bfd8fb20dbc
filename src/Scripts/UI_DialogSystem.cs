/*
 * Queues dialog messages and shows them one at a time in two TextMeshPro fields, with a DOTween
 * typewriter animation and an optional FMOD voice line. Every entry point (the AddDialogMessage
 * overloads, the debug adders and the quest event handlers) funnels into StompOtherMessages. That
 * method removes queued messages the new one may overwrite, appends it, and starts it at once when
 * nothing else is showing. ResetCurrentDialog pops the head of the queue and sets text, colour,
 * alignment and tween duration, but leaves _playing false. Update then starts the tween and voice
 * on a later frame, advances a timer, and calls ResetCurrentDialog again once the message has
 * shown long enough.
 */
using System;
using System.Collections.Generic;
using VALLARIA;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using NaughtyAttributes;
using FMODUnity;

public class UI_DialogSystem : MonoBehaviour
{
    public enum NotificationTypes { Quest, EquipCollect, ItemCollect }
    /// <summary>
    /// Minimum seconds the current message stays up before a queued message that can overwrite it
    /// may replace it early.
    /// </summary>
    [SerializeField]
    float _minDialogTime;
    /// <summary>
    /// Pause added after the draw time in GetMessageDrawTime, and after the voice length for
    /// narration messages in Update.
    /// </summary>
    [SerializeField]
    float _dialogPauseTime;
    /// <summary>
    /// Pause added after the typewriter draw time for non-narration messages before Update advances
    /// the queue.
    /// </summary>
    [SerializeField]
    float _nonNarrationPauseTime;
    /// <summary>
    /// Seconds per character, divided by the integer TextSpeed setting: 0.05 for 40 characters at
    /// speed 2 draws in 1 second.
    /// </summary>
    [SerializeField]
    float _perCharacterDrawTime;
    [SerializeField]
    TMPro.TextMeshProUGUI _characterText;
    [SerializeField]
    TMPro.TextMeshProUGUI _dialogText;
    /// <summary>
    /// Its endValueString and duration are set per message in ResetCurrentDialog, and its tween is
    /// rebuilt from them in Update.
    /// </summary>
    [SerializeField]
    DOTweenAnimation _textAnimManager;

    [SerializeField]
    Data_CharacterTickerDatabase _characters;

    /// <summary>
    /// ResetCurrentDialog first indexes _subtypeSettings by the subtype's enum value. It then
    /// reapplies any entry whose Subtype field matches, and ResetNarrationTextDisplay always reads
    /// entry 0.
    /// </summary>
    [System.Serializable]
    class DialogMessageSubtypeSettings 
    {
        public DialogSubType Subtype;
        public TextAlignmentOptions Alignment;
        public Color TextColor = Color.black;
    }

    [SerializeField]
    DialogMessageSubtypeSettings[] _subtypeSettings;

    [SerializeField]
    Data_DialogScriptDatabase _dialogDatabase;
    /// <summary>
    /// Pending messages, with the head at index 0; the message on screen has already been removed
    /// from this list.
    /// </summary>
    List<DialogMessage> _dialogQueue = new List<DialogMessage>();
    //stores message in case the queue needs to be paused
    List<DialogMessage> _pausedDialogQueue = new List<DialogMessage>();
    /// <summary>
    /// When false, ResetCurrentDialog returns at once and Update stops after its voice-state check,
    /// so the display freezes.
    /// </summary>
    bool _canUpdateDialog = true;

    /// <summary>
    /// Localization keys joined to the translated quest or item name in the quest notifications.
    /// </summary>
    [BoxGroup("Quest Keys")] [SerializeField] private string _questItemAquiredKey;
    [BoxGroup("Quest Keys")] [SerializeField] private string _questQuestAcceptedKey;
    [BoxGroup("Quest Keys")] [SerializeField] private string _questMissionAcceptedKey;
    [BoxGroup("Quest Keys")] [SerializeField] private string _questQuestCompleteKey;
    [BoxGroup("Quest Keys")] [SerializeField] private string _questMissionCompleteKey;
    [BoxGroup("Quest Keys")] [SerializeField] private string _questQuestFailKey;
    [BoxGroup("Quest Keys")] [SerializeField] private string _questMissionFailKey;

    /// <summary>
    /// Last message popped from the queue; unlike _currentMessage it is not nulled when the queue
    /// runs dry, so Update can still report its narrator once its voice line stops.
    /// </summary>
    DialogMessage _previousMessage;
    DialogMessage _currentMessage;
    /// <summary>
    /// Seconds since the current message was popped: scaled time for Passive messages, unscaled
    /// time for all others.
    /// </summary>
    float _dialogDisplayTimer;
    /// <summary>
    /// False after ResetCurrentDialog sets up a message; Update sets it true when it starts that
    /// message's tween and voice, so this start runs once per message.
    /// </summary>
    bool _playing;
    /// <summary>
    /// Assigned in Awake, so the most recently awakened component is the one other code reaches.
    /// </summary>
    public static UI_DialogSystem instance;
    public float PerCharacterDrawTime { get { return _perCharacterDrawTime; } }
    public float CurrentDialogMessageTime { get { return _currentDialogMessageTime; } }
    public bool Playing { get { return _playing; } }
    float _currentDialogMessageTime;
    /// <summary>
    /// Voice instance of the current message; stopped and released before a new one is created, and
    /// whenever the dialog advances or is cleared.
    /// </summary>
    FMOD.Studio.EventInstance _currentDialogAudioSource;

    /// <summary>
    /// Invoked with a narrator name, both when a new message starts playing and on every frame the
    /// voice instance reports STOPPING.
    /// </summary>
    public Action<string> OnCurrentDialogVOFinished;

    /// <summary>
    /// Looks up the ticker by exact name and queues a generated Misc message through the normal
    /// overwrite rules.
    /// </summary>
    public void DEBUGAddThugDialog()
    {
        Data_CharacterTickers ticker = GetCharacterDialog("Thug");
        StompOtherMessages(ticker.GenerateMessage(DialogTypes.Misc));
    }

    public void DEBUGAddPlayerDialog()
    {
        Data_CharacterTickers ticker = GetCharacterDialog("Kyoko");
        StompOtherMessages(ticker.GenerateMessage(DialogTypes.Misc));
    }

    //shorthand for the current passive dialog state (useful for checking talked to alley cats quest)
    public string GetCurrentPassiveDialogName()
    {
        // Nothing is showing, so there is no voice name to report.
        if (_currentMessage == null)
        {
            return string.Empty;
        }
        return _currentMessage.GetVOName();
    }

    public Data_DialogScript GetScript(string _scriptName)
    {
        return _dialogDatabase.GetDialogByString(_scriptName);
    }

    /// <summary>
    /// Restores alignment and colour from the first subtype settings entry.
    /// </summary>
    public void ResetNarrationTextDisplay()
    {
        _dialogText.alignment = _subtypeSettings[0].Alignment;
        _dialogText.color = _subtypeSettings[0].TextColor;
    }

    /// <summary>
    /// Same formula Update uses for the draw time, plus _dialogPauseTime; for example 0.05 × 40 / 2
    /// + 0.5 gives 1.5 seconds.
    /// </summary>
    public float GetMessageDrawTime(int _messageLength)
    {
        return (_perCharacterDrawTime * _messageLength) / ((int)GlobalSettings.instance.TextSpeed) + _dialogPauseTime;
    }

    /// <summary>
    /// Re-enabling discards anything queued while frozen; disabling keeps the queue as it is.
    /// </summary>
    public void ToggleUpdatingDialog(bool _enabled)
    {
        _canUpdateDialog = _enabled;
        if (_enabled)
        {
            _dialogQueue.Clear();
        }
    }

    /// <summary>
    /// Rewinding before killing resets the animated text. The queue and text are emptied, but
    /// _currentMessage and the voice are left alone, so Update keeps timing the current message.
    /// </summary>
    public void StompALLMessages()
    {
        _dialogQueue.Clear();
        _textAnimManager.tween.Rewind();
        _textAnimManager.tween.Kill();
        _dialogText.text = string.Empty;
    }

    public void AddDialogMessage(DialogMessage _message)
    {
        StompOtherMessages(_message);
    }

    public void AddDialogMessage(string _characterName, DialogTypes _dialogType)
    {
        Data_CharacterTickers ticker = GetCharacterDialog(_characterName);
        StompOtherMessages(ticker.GenerateMessage(_dialogType));
    }

    /// <summary>
    /// Unlike the two-argument overload, this one returns silently when no ticker has that name.
    /// </summary>
    public void AddDialogMessage(string _characterName, DialogTypes _dialogType, int _specify)
    {
        Data_CharacterTickers ticker = GetCharacterDialog(_characterName);
        if (ticker == null)
        {
            return;
        }
        StompOtherMessages(ticker.GenerateMessage(_dialogType, _specify));
    }

    /// <summary>
    /// Builds a System message with an empty narrator. Update neither times nor starts such a
    /// message, so it stays current until the next added message replaces it straight away in
    /// StompOtherMessages.
    /// </summary>
    public void AddDialogMessage(string _message)
    {
        DialogMessage message = new DialogMessage();
        message.Narrator = string.Empty;
        message.Character = DialogCharacterTypes.System;
        message.Message = Singleton<Localizer>.instance.GetTranslatedKey(_message, null);
        message.NarratorTextColor = Color.white;
        // Character types that StompOtherMessages tests queued messages against through
        // CanOverwrite; Passive is not in the list.
        message.Overwritters = new DialogCharacterTypes[] { DialogCharacterTypes.Boss, DialogCharacterTypes.Count, DialogCharacterTypes.Player, DialogCharacterTypes.Quest ,DialogCharacterTypes.System, DialogCharacterTypes.Thug };
        StompOtherMessages(message);
    }
    /// <summary>
    /// Same as the overload above, but with a caller-given narrator and character; a non-empty
    /// narrator lets Update time the message normally.
    /// </summary>
    public void AddDialogMessage(string _message, string _narrator, DialogCharacterTypes _character)
    {
        DialogMessage message = new DialogMessage();
        message.Narrator = _narrator;
        message.Character = _character;
        message.Message = Singleton<Localizer>.instance.GetTranslatedKey(_message, null);
        message.NarratorTextColor = Color.white;
        message.Overwritters = new DialogCharacterTypes[] { DialogCharacterTypes.Boss, DialogCharacterTypes.Count, DialogCharacterTypes.Player, DialogCharacterTypes.Quest ,DialogCharacterTypes.System, DialogCharacterTypes.Thug };
        StompOtherMessages(message);
    }

    /// <summary>
    /// Falls back to white when the lookup throws, including when no ticker matches, because
    /// GetCharacterDialog then returns null and reading its colour fails.
    /// </summary>
    public Color GetTickerCharacterColor(string _characterName) 
    {
        try
        {
            return GetCharacterDialog(_characterName).CharacterNameColor;
        }
        catch (Exception)
        {
            Debug.Log("<color=red>Getting Ticker Character Color Failed!</color>");
            Debug.Log("Character Name: " + _characterName);
            return Color.white;
        }
    }

    /// <summary>
    /// Stops the voice immediately and empties the queue and both texts, but leaves _currentMessage
    /// set; OnSceneLoaded follows with ResetCurrentDialog, which finds the queue empty and nulls
    /// it.
    /// </summary>
    public void Clear()
    {
        _currentDialogAudioSource.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        _currentDialogAudioSource.release();
        UI_HUDManager.Instance.SetPlayerHUDPortraitsDefault();
        _textAnimManager.tween.Kill();
        _dialogQueue.Clear();
        _dialogText.text = string.Empty;
        _characterText.text = string.Empty;

    }

    public void ResetCurrentDialog()
    {
        if(!_canUpdateDialog)
        {
            return;
        }
        // Before the current player chat is replaced, the flag stays true only if no queued
        // message is a player chat; in that case portraits go back to default, otherwise the
        // chatty idle pose is shown.
        if(_currentMessage != null && _currentMessage.IsPlayerCharacterChat())
        {
            bool playerStillChatting = true;
            for (int i = 0; i < _dialogQueue.Count; ++i)
            {
                if (_dialogQueue[i].IsPlayerCharacterChat())
                {
                    playerStillChatting = false;
                    break;
                }
            }
            if (playerStillChatting)
            {
                UI_HUDManager.Instance.SetPlayerHUDPortraitsDefault();
            }
            else
            {
                UI_HUDManager.Instance.SetChattyIdle(_currentMessage.PlayerCharacterIfPassive);
            }
        }

        // The timer is reset before the empty check, so a cleared display carries no old time into
        // the next message.
        _dialogDisplayTimer = 0;
        // With nothing queued, the display is emptied and _currentMessage is nulled, so Update
        // returns early until a message arrives.
        if (_dialogQueue.Count == 0)
        {
            _characterText.text = string.Empty;
            _dialogText.text = string.Empty;
            _currentMessage = null;
            _playing = false;
            return;
        }

        _currentMessage = _dialogQueue[0];
        // Fills the message's font fields by reference; Update copies them onto _dialogText every
        // frame.
        Singleton<Localizer>.instance.GetFontAssetMaterial(FontType.KOMTXTB, ref _currentMessage.FontAsset, ref _currentMessage.FontMaterial);
        _previousMessage = _currentMessage;
        // Once popped, the current message is out of the queue, so the overwrite sweep in
        // StompOtherMessages can no longer remove it.
        _dialogQueue.Remove(_currentMessage);

        _dialogDisplayTimer = 0;

        bool showSubtitless = GlobalSettings.instance.ShowSubtitles;
        // With subtitles off, the narrator label is blank and the typewriter target below is empty
        // too.
        _characterText.text = showSubtitless ? _currentMessage.Narrator + ":" : string.Empty;
        _characterText.color = _currentMessage.NarratorTextColor;

        // Subtype Count does not go through the array index; it gets white, left-aligned text, and
        // the match loop below can still override that.
        if (_currentMessage.Subtype == DialogSubType.Count)
        {
            _dialogText.color = Color.white;
            _dialogText.alignment = TextAlignmentOptions.Left;
        }
        else
        {
            _dialogText.alignment = _subtypeSettings[(int)_currentMessage.Subtype].Alignment;
            _dialogText.color = _subtypeSettings[(int)_currentMessage.Subtype].TextColor;
        }
        _dialogText.text = string.Empty;

        // Draw time without any pause: 0.05 × 60 characters / speed 3 = 1 second.
        _textAnimManager.duration =  ((_perCharacterDrawTime * _currentMessage.Message.Length) / ((int)GlobalSettings.instance.TextSpeed));

        if (showSubtitless)
        {
            _textAnimManager.endValueString = _currentMessage.Message;
        }
        else 
        {
            _textAnimManager.endValueString = string.Empty;
        }

        // A matching entry overrides the index lookup above, and a match on any non-narration
        // subtype also hides the narrator label.
        for (int i = 0; i < _subtypeSettings.Length; ++i)
        {
            if (_currentMessage.Subtype == _subtypeSettings[i].Subtype)
            {
                
                if (_currentMessage.Subtype != DialogSubType.Narration)
                {
                    _characterText.text = string.Empty;
                }
                _dialogText.color = _subtypeSettings[i].TextColor;
                _dialogText.alignment = _subtypeSettings[i].Alignment;
                
            }
        }

        // Update starts the tween and voice on its next run because this stays false.
        _playing = false;
    }

    /// <summary>
    /// Case-insensitive substring test on the narrator; a current message is required.
    /// </summary>
    public bool IsPrincipalVo()
    {
        return _currentMessage.Narrator.ToLower().Contains("principal");
    }

    /// <summary>
    /// Narrator "." is non-empty, so Update times this notice. Critical quests use the
    /// quest-accepted key, all others the mission-accepted key, followed by the translated quest
    /// name.
    /// </summary>
    private void OnQuestReceived(Data_QuestItem _quest)
    {
        UI_PhoneManager.LastNotificationScreen = 1;
        DialogMessage message = new DialogMessage();
        message.Narrator = ".";
        message.Character = DialogCharacterTypes.Quest;
        string nameToPass = Singleton<Localizer>.instance.GetTranslatedKey(_quest.ItemName, null);
        if(_quest.QuestType == QuestSuperTypes.Critical)
        {
            message.Message = Singleton<Localizer>.instance.GetTranslatedKey(_questQuestAcceptedKey, null) + " " + nameToPass;
        }
        else
        {
            message.Message = Singleton<Localizer>.instance.GetTranslatedKey(_questMissionAcceptedKey, null) + " " + nameToPass;
        }
        message.NarratorTextColor = Color.black;
        message.Overwritters = new DialogCharacterTypes[] { DialogCharacterTypes.Boss, DialogCharacterTypes.Count, DialogCharacterTypes.Player, DialogCharacterTypes.Quest ,DialogCharacterTypes.System, DialogCharacterTypes.Thug };
        message.Subtype = DialogSubType.QuestStart;
        StompOtherMessages(message);
    }

    private void OnQuestUpdated(Data_QuestItem _quest, Data_QuestItemRequirement _message)
    {
        DialogMessage message = new DialogMessage();
        message.Narrator = ".";
        message.Character = DialogCharacterTypes.Quest;
        string nameToPass = Singleton<Localizer>.instance.GetTranslatedKey(_message.ItemName, null);

        // Asset names are lowercased and tested in this order, so a name containing both "ride"
        // and "snitch" gets LBL_DESTROYED.
        if (_quest.name.ToLower().Contains("mayor") || _quest.name.ToLower().Contains("ride"))
        {
            message.Message = nameToPass + " " + Singleton<Localizer>.instance.GetTranslatedKey("LBL_DESTROYED", null);
        }
        else if (_quest.name.ToLower().Contains("snitch"))
        {
            message.Message = nameToPass + " " + Singleton<Localizer>.instance.GetTranslatedKey("LBL_DEFEATED", null);
        }
        else
        {
            message.Message = nameToPass + " " + Singleton<Localizer>.instance.GetTranslatedKey(_questItemAquiredKey, null);
        }
        message.NarratorTextColor = Color.black;
        message.Overwritters = new DialogCharacterTypes[] { DialogCharacterTypes.Boss, DialogCharacterTypes.Count, DialogCharacterTypes.Player, DialogCharacterTypes.Quest ,DialogCharacterTypes.System, DialogCharacterTypes.Thug };
        message.Subtype = DialogSubType.ItemCollect;
        StompOtherMessages(message);
    }

    private void OnQuestGatherCompleted(Data_QuestItem _quest)
    {
    }

    private void OnQuestCompleted(Data_QuestItem _quest)
    {
        // Swallows the first completion of a quest whose English name contains "gross"; later
        // completions are shown. The flag is per component and is not reset on scene load.
        if(!grossAppetiteCheck && _quest.ItemNameEnglish.ToLower().Contains("gross"))
        {
            grossAppetiteCheck = true;
            return;
        }
        DialogMessage message = new DialogMessage();
        message.Narrator = ".";
        message.Character = DialogCharacterTypes.Quest;
        string nameToPass = Singleton<Localizer>.instance.GetTranslatedKey(_quest.ItemName, null);
        if(_quest.QuestType == QuestSuperTypes.Critical)
        {
            message.Message = Singleton<Localizer>.instance.GetTranslatedKey(_questQuestCompleteKey, null) + " " + nameToPass;
        }
        else
        {
            message.Message = Singleton<Localizer>.instance.GetTranslatedKey(_questMissionCompleteKey, null) + " " + nameToPass;
        }
        message.NarratorTextColor = Color.black;
        message.Overwritters = new DialogCharacterTypes[] { DialogCharacterTypes.Boss, DialogCharacterTypes.Count, DialogCharacterTypes.Player, DialogCharacterTypes.Quest ,DialogCharacterTypes.System, DialogCharacterTypes.Thug };
        message.Subtype = DialogSubType.QuestComplete;
        StompOtherMessages(message);
    }

    protected void StompOtherMessages(DialogMessage _newMessage)
    {
        // An immediate message first drops every queued non-immediate message.
        if (_newMessage.ImmediateOverwrite)
        {
            ClearAllNonImmediates();
        }

        // The index steps back after each RemoveAt so the element that shifts into that slot is
        // still checked.
        for (int i = 0; i < _dialogQueue.Count; ++i)
        {
            if (_newMessage.CanOverwrite(_dialogQueue[i].Character))
            {
                _dialogQueue.RemoveAt(i);
                --i;
            }
        }
        _dialogQueue.Add(_newMessage);

        // Starts straight away when this is the only queued message and nothing is showing, or
        // when the current message has no narrator, since Update never times such a message out;
        // otherwise Update advances the queue when timing allows.
        if ((_dialogQueue.Count == 1 && _currentMessage == null) || (_currentMessage != null && string.IsNullOrEmpty(_currentMessage.Narrator)))
        {
            ResetCurrentDialog();
        }
    }

    protected void ClearAllNonImmediates()
    {
        // Stepping the index back after RemoveAt keeps the element that shifts down from being
        // skipped.
        for (int i = 0; i < _dialogQueue.Count; ++i)
        {
            if (!_dialogQueue[i].ImmediateOverwrite)
            {
                _dialogQueue.RemoveAt(i);
                --i;
            }
        }
    }

    /// <summary>
    /// Exact, case-sensitive name match; the first match wins, and null is returned when none
    /// matches.
    /// </summary>
    protected Data_CharacterTickers GetCharacterDialog(string _name)
    {
        for (int i = 0; i < _characters.AllTickers.Count; ++i)
        {
            if (_characters.AllTickers[i].CharacterName.Equals(_name))
            {
                return _characters.AllTickers[i];
            }
        }
        return null;
    }

    protected void Update()
    {
        FMOD.Studio.PLAYBACK_STATE state = FMOD.Studio.PLAYBACK_STATE.STOPPED;
        _currentDialogAudioSource.getPlaybackState(out state);
        // Uses the previous message's narrator; this fires on every frame the STOPPING state
        // lasts.
        if(state == FMOD.Studio.PLAYBACK_STATE.STOPPING)
        {
            if (OnCurrentDialogVOFinished != null)
            {
                if (_previousMessage != null)
                {
                    print("DIALOG VO ENDED: " + _previousMessage.Narrator);
                    OnCurrentDialogVOFinished(_previousMessage.Narrator);
                }
            }
        }


        if (!_canUpdateDialog)
        {
            // While frozen, portraits are forced back to default on every frame.
            if(UI_HUDManager.Instance != null)
            {
                UI_HUDManager.Instance.SetPlayerHUDPortraitsDefault();
            }
            return;
        }
        // Messages with no narrator are never timed or started here.
        if(_dialogQueue == null || _currentMessage == null || string.IsNullOrEmpty(_currentMessage.Narrator))
        {
            return;
        }
        // Passive messages use scaled time, so they stall with the game's time scale; other
        // messages keep running while time is stopped.
        float dialogTimeModifier = (_currentMessage.Character == DialogCharacterTypes.Passive) ? Time.deltaTime : Time.unscaledDeltaTime;
        _dialogDisplayTimer += dialogTimeModifier;

        _dialogText.font = _currentMessage.FontAsset;
        _dialogText.fontMaterial = _currentMessage.FontMaterial;

        if (_playing && _currentMessage.Character == DialogCharacterTypes.Passive)
        {
            // In Paused or Tutorial state, a playing Passive message pauses its tween and voice
            // and goes fully transparent; otherwise both texts return to full alpha.
            if(GameState.CurrentState == GameStates.Paused || GameState.CurrentState == GameStates.Tutorial)
            {
                _textAnimManager.DOPause();
                _currentDialogAudioSource.setPaused(true);
                Color tempColor = _characterText.color;
                tempColor.a = 0;
                _characterText.color = tempColor;
                tempColor = _dialogText.color;
                tempColor.a = 0;
                _dialogText.color = tempColor;

            }
            else
            {
                _textAnimManager.DOPlay();
                _currentDialogAudioSource.setPaused(false);
                if (_currentMessage.Subtype == DialogSubType.Narration)
                {
                    Color tempColor = _characterText.color;
                    tempColor.a = 1;
                    _characterText.color = tempColor;
                    tempColor = _dialogText.color;
                    tempColor.a = 1;
                    _dialogText.color = tempColor;
                }
                else
                {
                    Color tempColor = _characterText.color;
                    tempColor.a = 1;
                    _characterText.color = tempColor;
                    tempColor = _dialogText.color;
                    tempColor.a = 1;
                    _dialogText.color = tempColor;
                }
            }
        }


        // First frame after ResetCurrentDialog: rebuilds the tween from the new settings, stops
        // the old voice, notifies listeners with the new narrator, starts the new voice if one is
        // named, and updates HUD portraits.
        if (!_playing)
        {
            _playing = true;
            _textAnimManager.autoPlay = true;
            _textAnimManager.tween.Rewind();
            _textAnimManager.tween.Kill();
            _textAnimManager.CreateTween();
            _textAnimManager.tween.Play();
            _currentDialogAudioSource.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _currentDialogAudioSource.release();
            if (_currentMessage != null)
            {
                if (OnCurrentDialogVOFinished != null)
                {
                    print("DIALOG VO ENDED: " + _currentMessage.Narrator);
                    OnCurrentDialogVOFinished(_currentMessage.Narrator);
                }
                if (!string.IsNullOrEmpty(_currentMessage.VO))
                {
                    _currentDialogAudioSource = RCGAudio.instance.CreateEventInstance(_currentMessage.VO);
                    _currentDialogAudioSource.start();
                }
                
                if(_currentMessage.IsPlayerCharacterChat())
                {
                    UI_HUDManager.Instance.AnimateChattyPortrait(_currentMessage.PlayerCharacterIfPassive);
                }
                else if(_currentMessage.Narrator.ToLower() == "yamada")
                {
                    UI_HUDManager.Instance.SetHUDDefaultKeepup();
                }
            }
        }
        // After the minimum time, a queued head that can overwrite the current character cuts it
        // short; the new message starts on the next frame because _playing is false again.
        if (_dialogDisplayTimer >= _minDialogTime)
        {
            if (_dialogQueue.Count > 0 && _dialogQueue[0].CanOverwrite(_currentMessage.Character))
            {
                ResetCurrentDialog();
                _currentDialogAudioSource.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                _currentDialogAudioSource.release();
                
            }
        }
        float messageDrawTime = ((_perCharacterDrawTime * _currentMessage.Message.Length) / ((int)GlobalSettings.instance.TextSpeed));
        // Narration waits for its voice length plus _dialogPauseTime; other subtypes wait for the
        // draw time plus _nonNarrationPauseTime. For example, 0.05 × 40 / 1 + 1.5 = 3.5 seconds.
        float reqTimeToWait = _currentMessage.Subtype == DialogSubType.Narration ? RCGAudio.instance.GetAudioLength(_currentMessage.VO) + _dialogPauseTime : messageDrawTime + _nonNarrationPauseTime;
        
        if (_dialogDisplayTimer >= reqTimeToWait)
        {
            ResetCurrentDialog();
        }
        

        // Runs after any reset above, hence the null check. With subtitles off, these subtype and
        // character pairs are made fully transparent on each frame after the alpha restore above.
        if (_currentMessage != null && 
            (_currentMessage.Subtype == DialogSubType.Count ||
            _currentMessage.Subtype == DialogSubType.Narration ||
            _currentMessage.Subtype == DialogSubType.Misc) && 
            (_currentMessage.Character == DialogCharacterTypes.Count ||
            _currentMessage.Character == DialogCharacterTypes.Passive ||
            _currentMessage.Character == DialogCharacterTypes.Thug ||
            _currentMessage.Character == DialogCharacterTypes.Boss) )
        {
            if (!GlobalSettings.instance.ShowSubtitles)
            {
                _characterText.color = Color.clear;
                _dialogText.color = Color.clear;
            }
        }
    }



    protected void OnSceneLoaded(Scene _scene, LoadSceneMode _mode)
    {
        // Clearing first leaves an empty queue, so ResetCurrentDialog then nulls the current
        // message and blanks the display.
        Clear();
        ResetCurrentDialog();
    }

    /// <summary>
    /// Subscribes to scene loads and to the QuestManager singleton's quest events; OnDestroy
    /// removes the same handlers.
    /// </summary>
    protected void Awake()
    {
        instance = this;
        _characterText.text = string.Empty;
        SceneManager.sceneLoaded += OnSceneLoaded;
        Singleton<QuestManager>.instance.OnQuestUpdated += OnQuestUpdated;
        Singleton<QuestManager>.instance.OnQuestReceived += OnQuestReceived;
        Singleton<QuestManager>.instance.OnQuestGatherCompleted += OnQuestGatherCompleted;
        Singleton<QuestManager>.instance.OnQuestCompleted += OnQuestCompleted;
    }

    protected void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        Singleton<QuestManager>.instance.OnQuestUpdated -= OnQuestUpdated;
        Singleton<QuestManager>.instance.OnQuestReceived -= OnQuestReceived;
        Singleton<QuestManager>.instance.OnQuestGatherCompleted -= OnQuestGatherCompleted;
        Singleton<QuestManager>.instance.OnQuestCompleted -= OnQuestCompleted;
    }

    /// <summary>
    /// One-shot flag read and set only by OnQuestCompleted.
    /// </summary>
    bool grossAppetiteCheck = false;
}
