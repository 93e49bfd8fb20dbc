/*
 * Holds players and bosses still while a portrait dialog plays at the start of a level, then hands
 * control back and can start the boss fight. Start resolves the four dialog scripts and, unless
 * DEBUGSKIP is set, waits for the players to spawn or carries on at once if they already have.
 * That player callback locks input when the dialog may play, freezes boss AI, and starts a
 * coroutine that waits for the dialog system and _waitTime. The dialog then plays if the skip
 * event has not fired, or when NegateEventCheck forces it; otherwise input is unlocked straight
 * away. During the dialog, each new line fires the configured UnityEvents whose VO id appears in
 * it, and the end callback restores input, AI, camera and music, then invokes _OnFinishPortrait.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using VALLARIA;
using Rewired;
using Cinemachine;

namespace VALLARIA {
    /// <summary> Spawn game like normal, spawns a portrait dialog to play once a level starts. </summary>
    public partial class StartSceneWithPortraits : MonoBehaviour
    {
        public bool NegateEventCheck = false;
        public bool DEBUGSKIP = false;
        [SerializeField] private Data_DialogScriptDatabase _scriptDatabase = null;
        [SerializeField] private RCG_Event _dontPlayIfFiredEvent = null;

        /// <summary>
        /// When true, the end of the dialog stops the level music and _levelMusicSFX_OnFinish is
        /// ignored.
        /// </summary>
        public bool _killMusic_OnFinish = false;
        private UI_PortraitDialogSystem _portraitSystem;
        private bool _portraitPlayed;

        [SerializeField]
        [NaughtyAttributes.BoxGroup("StartSceneWithPortraits")]
        private ActionToPlayDuringVO[] allActionDuringLine = null;

        [SerializeField]
        [NaughtyAttributes.BoxGroup("StartSceneWithPortraits")]
        private float _DelayBeforeCallingOnFinishPortrait;

        [SerializeField]
        [NaughtyAttributes.BoxGroup("StartSceneWithPortraits")]
        private UnityEvent _OnFinishPortrait = null;

        private BossBaseEntity mBossEntity;


        [SerializeField]
        private SubBossBaseEntity[] _SubBossEntity = null;


        [NaughtyAttributes.BoxGroup("StartSceneWithPortraits")]
        [SerializeField] private Door _door;
        /// <summary>
        /// Set by ForcePlayerToUseDoor so the player is sent through the door once;
        /// FinishPortrait_Callback only reads it.
        /// </summary>
        private bool bDoorCalled = false;

        // Wait variables
        [SerializeField] private float _waitTime = 0.1f;
        // Keys
        [NaughtyAttributes.ValidateInputAttribute("ValidateScriptsOrder", "Scripts order is not correct! Should be Misako, Kyoko, Kunio, Riki.")]
        [SerializeField] private string[] _scriptKeys = new string[4];
        // Play Music Config
        [SerializeField] [FMODUnity.EventRef] private string _levelMusicSFX_OnFinish = string.Empty;

        private Data_DialogScript[] _scripts = new Data_DialogScript[4];
        /// <summary>
        /// Filled only when CanBePlayed was true at player load, so UnlockPlayerInput releases
        /// exactly the inputs that were locked.
        /// </summary>
        private List<PlayerInput> _allPlayerInput = new List<PlayerInput>();


        [NaughtyAttributes.BoxGroup("StartSceneWithPortraits")]
        [SerializeField] private bool _StartBossFight = true;
        [NaughtyAttributes.BoxGroup("StartSceneWithPortraits")]
        [SerializeField] private bool _ClearAtEnd = true;

        private void OnPlayPortraits() {
            // There are three outcomes: play when not blocked; play anyway when blocked but
            // NegateEventCheck is set; otherwise release input and point the camera at the
            // players. In the NegateEventCheck case no input was locked at load, because that lock
            // also depends on CanBePlayed.
            if (CanBePlayed()) {
                PlayPortraits();
            } else
            if (NegateEventCheck) {
                PlayPortraits();
            } else {
                // If we skipped the PlayPortraits() version of this method,
                // then unlock the player inputs now.
                UnlockPlayerInput();
                // Plus, set the CinemachineTargetGroup to not follow the boss.
                BossStageController.SetCameraToFollowPlayer();
            }
        }

        #region portraits
        /// <summary> Check if the level should be skipped. </summary>
        public bool CanBePlayed(){
            // Blocked when the event manager reports the event as already called (a non-null
            // result) or when DEBUGSKIP is set.
            return EventManager.instance.GetEventCalled(_dontPlayIfFiredEvent) == null && !DEBUGSKIP;
        }

        /// <summary> Play the Persona dialog system. </summary>
        private void PlayPortraits()
        {
            // Grab static method.
            _portraitSystem = UI_DialogSystem.instance.GetComponent<UI_PortraitDialogSystem>();

            // Set the current script and play the dialog.
            _portraitSystem.CurrentScript = _scripts[(int)GlobalSettings.instance.Player0Character];
            _portraitSystem.PlayPortraits(true, _ClearAtEnd);

            // Both handlers are removed together at the end of OnPortraitsEnded_Callback.
            _portraitSystem.OnPortraitsEnded += OnPortraitsEnded_Callback;
            _portraitSystem.OnNewDialogLineStart += OnLineStart_Callback;
        }
        #endregion

        #region scripts
        private void GetScripts()
        {
            for (int i = 0; i < _scriptKeys.Length; i++){
                _scripts[i] = _scriptDatabase.GetDialogByString(_scriptKeys[i]);
            }
        }
        #endregion
        #region unity
        protected void Start(){
            bDoorCalled = false;

            Debug.Log("StartScreenWithPortraits = Start");

            GetScripts();
            if (DEBUGSKIP)
                return;

            Debug.Log("StartScreenWithPortraits pass DEBUGSKIP");

            // Event dialog can be called when player player is not loaded. We don't need to wait if we can load it
            if (!PlayerManager.Instance.PlayersLoaded) {

                Debug.Log("PlayerManager.Instance.PlayersLoaded == false");
                PlayerManager.Instance.OnPlayersSpawned += OnPlayerLoaded_Callback;
            } else {

                Debug.Log("PlayerManager.Instance.PlayersLoaded == true");

                OnPlayerLoaded_Callback(PlayerManager.Instance.Players);
            }
        }

        protected void OnDestroy() {
            // Also removes the handler if this object is destroyed before the players ever spawn.
            PlayerManager.Instance.OnPlayersSpawned -= OnPlayerLoaded_Callback;
        }
        public void OnPlayerLoaded_Callback(Player[] inPlayers) {

            // Reads PlayerManager.Instance.Players rather than the inPlayers argument, and skips
            // empty slots.
            if (CanBePlayed()) {
                // Find all player inputs, if CanBePlayed()...
                for (int i = 0; i < PlayerManager.Instance.Players.Length; i++) {
                    if (PlayerManager.Instance.Players[i] == null)
                        continue;
                    var _Input = PlayerManager.Instance.Players[i].GetComponent<PlayerInput>();
                    _allPlayerInput.Add(_Input);
                    _Input.LockInput = true;
                }
            }

            // Boss AI is frozen whether or not the dialog will play.
            mBossEntity = FindObjectOfType<BossBaseEntity>();
            if (mBossEntity != null) {
                mBossEntity.SetAIChangeState(false);
            }
            // Only the array is checked for null; each entry is used directly.
            if(_SubBossEntity != null) {
                for (int i = 0; i < _SubBossEntity.Length; i++) {
                    _SubBossEntity[i].SetAIChangeState(false);
                }
            }

            Debug.Log("before StartCoroutine(CoCheckPortraitsStart());");

            StartCoroutine(CoCheckPortraitsStart());

            // Unsubscribing means a later spawn event will not lock inputs again or start a second
            // coroutine.
            PlayerManager.Instance.OnPlayersSpawned -= OnPlayerLoaded_Callback;
        }

        private IEnumerator CoCheckPortraitsStart(){
            float _timeInWaiting = 0.0f;
            yield return new WaitForEndOfFrame();
            while (UI_DialogSystem.instance == null) {
                yield return new WaitForEndOfFrame();
                _timeInWaiting += Time.deltaTime;
            }

            // The polling time is subtracted from _waitTime, so the total delay stays near
            // _waitTime; if polling already took longer, the dialog plays at once.
            float waitTimeActual = _waitTime - _timeInWaiting;
            if (waitTimeActual > 0.0f){
                yield return new WaitForSeconds(waitTimeActual);
            }
            OnPlayPortraits();
        }

        #endregion unity

        /// <summary>
        /// Inspector validator for _scriptKeys. It returns true only for exactly four non-null keys
        /// where key i contains the name of PlayerCharacters value i, ignoring case.
        /// </summary>
        protected bool ValidateScriptsOrder(string[] _scripts)
        {
            // Unfound scripts will remain null instead of a false identifier.
            bool _CanDebug = true;

            if (_scripts.Length != 4)
            {
                _CanDebug = false;
            }
            PlayerCharacters _char = PlayerCharacters.Misako;
            for (int i = 0; i < 4; i++)
            {
                if (_CanDebug && _scripts[i] != null)
                {
                    _char = (PlayerCharacters)i;
                    if (!_scripts[i].ToLower().Contains(_char.ToString().ToLower()))
                    {
                        _CanDebug = false;
                    }
                }
                if (_scripts[i] == null)
                {
                    _CanDebug = false;
                    break;
                }
            }
            return _CanDebug;
        }

        /// <summary> After the Persona dialog ends, switch player controls back on, release any random boss controls etc. </summary>
        private void OnPortraitsEnded_Callback() {

            if (_StartBossFight) {
                // UnLockPlayerInput
                UnlockPlayerInput();

                // Set mBossEntity CameraControl_SetWhoToFollow
                if (mBossEntity != null) {
                    // Points the boss camera control at the players and lets the boss AI change
                    // state again.
                    mBossEntity.CameraControl_SetWhoToFollow_base(BossBaseEntity.CameraFollowingBase.Players);

                    mBossEntity.SetAIChangeState(true);
                }

                // Sub-bosses frozen in OnPlayerLoaded_Callback are released here the same way.
                if(_SubBossEntity != null) {
                    for (int i = 0; i < _SubBossEntity.Length; i++) {
                        _SubBossEntity[i].SetAIChangeState(true);
                    }
                }

                // Enable Cine
                GameplayCamera.instance.EnableCinemachineBrain(true);

                // Play Music Config
                if (_killMusic_OnFinish) {
                    // Stopping the music takes priority over switching it; if neither applies, the
                    // current level music keeps playing.
                    MusicManager.instance.StopLevelMusic(0.0f);
                } else if (!string.IsNullOrEmpty(_levelMusicSFX_OnFinish)) {
                    MusicManager.instance.SwitchLevelMusic(_levelMusicSFX_OnFinish, 0.0f);
                }

                // Play Announcement
                UI_BossFightAnnouncer.instance.CallAnnouncer(UI_BossFightAnnouncer.enumAnnouncer.fight);
            } else {
                // GO BACK TO PARK
                Time.timeScale = 1f;
            }

            if(_OnFinishPortrait != null) {
                // Invoked on both paths, after the boss-fight setup when _StartBossFight is true.
                _OnFinishPortrait.Invoke();
            }

            // Unsubscribe from method.
            _portraitSystem.OnPortraitsEnded -= OnPortraitsEnded_Callback;
            _portraitSystem.OnNewDialogLineStart -= OnLineStart_Callback;
        }


        /// <summary> Invoke the actions whose VO id is part of the starting line's VO. </summary>
        private void OnLineStart_Callback(DialogLine dialogLine) {

            // The match is a case-insensitive substring test. For example, an id "intro_02" fires
            // for the line "Intro_02_b".
            string _VOLine = dialogLine.VOLine.ToLower();
            for (int i = 0; i < allActionDuringLine.Length; i++) {
                ActionToPlayDuringVO _act = allActionDuringLine[i];
                string _toCheckWith = _act._VO_ID.ToLower();

                if (_VOLine.Contains(_toCheckWith)) {
                    // Every matching action fires, so several events can run for one line.
                    _act.m_EventToCall.Invoke();
                }
            }
        }

        #region controls
        /// <summary> After the Persona dialog ends, switch player controls back on. </summary>
        private void UnlockPlayerInput()
        {
            if (_allPlayerInput != null)
            {
                for (int i = 0; i < _allPlayerInput.Count; i++)
                {
                    // Clears the lock only on the inputs gathered at player load.
                    _allPlayerInput[i].LockInput = false;
                }
            }
        }
        #endregion
        public void ForcePlayerToUseDoor()
        {
            if (!bDoorCalled)
            {
                // The flag stops repeat calls from sending the player through the door again.
                _door.ForcePlayerLeave(_DelayBeforeCallingOnFinishPortrait, false);
                bDoorCalled = true;
            }
        }
        public void FinishPortrait_Callback() {
            if (!bDoorCalled) {
                // Acts only if ForcePlayerToUseDoor has not already triggered the door, passing -1
                // as the delay.
                _door.ForcePlayerLeave(-1.0f, false);
            }
        }
    }

    [System.Serializable]
    public class ActionToPlayDuringVO
    {
        /// <summary>
        /// Configured in the inspector; StartSceneWithPortraits invokes the event when a starting
        /// line's VO string contains _VO_ID, ignoring case.
        /// </summary>
        public UnityEvent m_EventToCall = null;
        public string _VO_ID = string.Empty;
    }
}
