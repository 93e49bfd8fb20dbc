/*
 * After a boss fight, plays a portrait dialog chosen by the first player's character, then zooms
 * an iris onto the defeated boss and forces the player out through a door. Nothing starts by
 * itself: Start resolves the four dialog scripts from their keys, and ForcePlay launches, once per
 * component, a coroutine that waits for the dialog system to exist and for the rest of _waitTime.
 * When the dialog ends, the callback finds the boss, starts the zoom and unsubscribes itself. The
 * door exit runs from the zoom's completion callback.
 */
using System.Collections;
using UnityEngine;
using VALLARIA;

namespace VALLARIA
{
    /// <summary> Spawns a portrait dialog after a boss battle ends. </summary>
    public class PostBossBattleSceneWithPortraits : MonoBehaviour
    {
        public bool NegateEventCheck = false;
        public bool DEBUGSKIP = false;

        [SerializeField] private Data_DialogScriptDatabase _scriptDatabase = null;
        [SerializeField] private RCG_Event _dontPlayIfFiredEvent = null;

        private UI_PortraitDialogSystem _portraitSystem;
        private bool _portraitPlayed;


        [SerializeField] private Door mDoor = null;
        // Extra variable in case if we end up here
        [SerializeField] private bool _IsDoorToCredit = false;

        // Wait variables
        [SerializeField] private float _waitTime = 0.1f;

        // Keys
        [NaughtyAttributes.ValidateInputAttribute("ValidateScriptsOrder", "Scripts order is not correct! Should be Misako, Kyoko, Kunio, Riki.")]
        [SerializeField] private string[] _scriptKeys = new string[4];
        /// <summary>
        /// Indexed by (int)GlobalSettings.instance.Player0Character, so the slot order must follow
        /// the PlayerCharacters enum; ValidateScriptsOrder checks that each key contains the
        /// matching enum name.
        /// </summary>
        private Data_DialogScript[] _scripts = new Data_DialogScript[4];
        // Play Music Config
        [SerializeField] [FMODUnity.EventRef] private string _levelMusicSFX_OnStart = string.Empty;

        PlayerInput[] mAllPlayerInput;
        private BossBaseEntity mBossEntity;

        //--- Privates
        private void OnPlayPortraits()
        {
            PlayPortraits();
        }

        /// <summary> Restart the dialog and continue after delay. </summary>
        void PlayPortraits()
        {
            // Grab static method.
            _portraitSystem = UI_DialogSystem.instance.GetComponent<UI_PortraitDialogSystem>();

            // Set the current script and play the dialog.
            _portraitSystem.CurrentScript = _scripts[(int)GlobalSettings.instance.Player0Character];
            _portraitSystem.PlayPortraits(true);

            // Play custom music if not empty...
            if (!string.IsNullOrEmpty(_levelMusicSFX_OnStart)){
                // The music change happens as the dialog starts, not when it ends.
                MusicManager.instance.SwitchLevelMusic(_levelMusicSFX_OnStart, 0.0f);
            }

            // The subscription is added on each play and removed inside OnPortraitsEnded_Callback.
            _portraitSystem.OnPortraitsEnded += OnPortraitsEnded_Callback;
        }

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
            GetScripts();
        }

        public void ForcePlay()
        {
            if (!_portraitPlayed)
            {
                StartCoroutine(CoCheckPortraitsStart());
                // The flag is set as soon as the coroutine starts, so later ForcePlay calls are
                // ignored even before the dialog appears.
                _portraitPlayed = true;
            }
        }
        private IEnumerator CoCheckPortraitsStart(){
            float _timeInWaiting = 0.0f;
            yield return new WaitForEndOfFrame();
            // Polls at each end of frame until the dialog system exists, adding scaled frame time
            // to the time already waited.
            while (UI_DialogSystem.instance == null) {
                yield return new WaitForEndOfFrame();
                _timeInWaiting += Time.deltaTime;
            }

            // Subtracting the polling time keeps the total delay near _waitTime. For example, 0.1
            // s minus 0.03 s of polling waits 0.07 s more; if polling took longer than _waitTime,
            // the dialog plays at once.
            float waitTimeActual = _waitTime - _timeInWaiting;
            if (waitTimeActual > 0.0f) {
                yield return new WaitForSeconds(waitTimeActual);
            }
            OnPlayPortraits();
        }

        #endregion unity

        /// <summary>
        /// Inspector validator named by the attribute on _scriptKeys. It returns true only when
        /// there are exactly four keys, none null, and key i contains the name of PlayerCharacters
        /// value i, ignoring case.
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
                // Once a mismatch clears the flag, name checks stop, but null entries are still
                // detected.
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


        private void OnPortraitsEnded_Callback() {
            Vector2 zoompos = Vector2.zero;
            // The boss is found on first use and cached for later calls.
            if(mBossEntity == null) {
                mBossEntity = FindObjectOfType<BossBaseEntity>();
            }

            if(mBossEntity != null){
                // For this two-boss entity, the zoom targets the sub-boss returned by
                // GetBossThatGotHitLast_Died. Otherwise it targets the main boss sprite. With no
                // boss found, the zoom centres on Vector2.zero.
                if(mBossEntity is HasabeAndMamiBossEntity) {
                    HasabeAndMamiBossEntity _Boss = mBossEntity as HasabeAndMamiBossEntity;
                    SubBossBaseEntity _sub = _Boss.GetBossThatGotHitLast_Died();
                    zoompos = _sub.CharacterSprite.RendererPosition;
                } else if(mBossEntity.CharacterSprite != null) {
                    mBossEntity.FindCharacterSprite();
                    zoompos = mBossEntity.CharacterSprite.RendererPosition;
                }
            }
            
            UI_Iris.instance.StartZoom(zoompos, OnIrisFinish);

            // Removing the handler keeps a later dialog on the shared portrait system from running
            // this zoom again.
            _portraitSystem.OnPortraitsEnded -= OnPortraitsEnded_Callback;
        }

        private void OnIrisFinish() {
            // With no door assigned, the zoom simply ends without moving the player.
            if(mDoor != null) mDoor.ForcePlayerLeave(0f, true);
        }

    }
}
