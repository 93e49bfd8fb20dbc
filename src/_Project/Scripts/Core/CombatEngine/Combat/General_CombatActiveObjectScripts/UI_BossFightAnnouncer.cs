/*
 * Plays the boss-fight intro ("VS") and outro ("KO") screens on top of gameplay. CallAnnouncer is
 * the entry point: fight runs PlayVS, which pauses time, fills the VS particle portraits and names
 * from _VS_CharData by class name, freezes player controls and fades out the HUD, and then a
 * real-time coroutine undoes all of that after _VS_TimeOnScreen. finish runs PlayKO, which pauses
 * time, shows the KO effect and sound, and resumes after a real-time delay. Both coroutines wait
 * in unscaled time because Time.timeScale is 0 while they run. _PlayingKO and _OldTimeScale are
 * shared with OnDestroy, which resets the time scale if the object is destroyed mid-sequence.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using quaveLia;

namespace VALLARIA
{
    /// <summary>
    /// Expects an Image and an Animator on the same object, both read in Awake; PlayOutro samples
    /// the Animator.
    /// </summary>
    public class UI_BossFightAnnouncer : Singleton<UI_BossFightAnnouncer>
    {
        private Image mUI;
        public RectTransform mRectToShake;
        [SerializeField] private GameObject mGo_Fight;
        [SerializeField] private Sprite mSprite_Fight;
        [SerializeField] private Sprite mSprite_Finish;
        /// <summary>
        /// Raised by _ANIMATION_OnOutroScreenFilledUp, and stays null until a listener subscribes.
        /// </summary>
        public System.Action OnOutroScreenFilledUp;
        private Animator mAnimator;

        [NaughtyAttributes.BoxGroup("VS")]
        [SerializeField] private RectTransform myRectTransform_VS;
        [NaughtyAttributes.BoxGroup("VS")]
        [SerializeField] private GameObject _vfx_VS_Single;
        [NaughtyAttributes.BoxGroup("VS")]
        [SerializeField] private GameObject _vfx_VS_Multi;
        [NaughtyAttributes.BoxGroup("VS")]
        [SerializeField] private VS_CharData[] _VS_CharData;
        /// <summary>
        /// One entry per character, holding the portrait material and the name material for that
        /// character's VS particle systems.
        /// </summary>
        [System.Serializable]
        public class VS_CharData
        {
            public string _name = string.Empty;
            public Material _material_Port;
            public Material _material_Name;
        }

        /// <summary>
        /// Length of DisplayMessage's countdown, in seconds of unscaled time.
        /// </summary>
        private float fTimeToPlay = 5;
        [NaughtyAttributes.BoxGroup("VS")]
        [SerializeField] private float _VS_TimeOnScreen = 5.0f;
        /// <summary>
        /// Time scale captured just before PlayVS or PlayKO pause the game; only OnDestroy reads it
        /// back.
        /// </summary>
        private float _OldTimeScale = 1.0f;
        private float _OldOrthographicSize = 1.0f;
        /// <summary>
        /// Reference size for the ratio in PlayKo_ZoomInCamera; a camera at 2.109375 gives a scale
        /// of 0.5.
        /// </summary>
        private float _MaxOrthographicSize = 4.21875f;
        private float _ScaleOfOrthographicSize = 1.0f;
        private BossBaseEntity currBoss;
        /// <summary>
        /// True from the start of PlayVS until its coroutine finishes.
        /// </summary>
        private bool _PlayingVS = false;


        [NaughtyAttributes.BoxGroup("KO")]
        [SerializeField] private RectTransform myRectTransform;
        [NaughtyAttributes.BoxGroup("KO")]
        [SerializeField] private GameObject _vfx_KO;
        /// <summary>
        /// Polled by _CoWaitUntilVFXFinish; while it or its Vfx is null, that wait ends at once.
        /// </summary>
        private quaveLia.VfxObject _vfxObject_KO;
        /// <summary>
        /// Set by PlayKO or PlayKo_ZoomInCamera and cleared when a KO wait coroutine ends;
        /// IsPlayingKO and OnDestroy read it.
        /// </summary>
        private bool _PlayingKO = false;
        private CinemachineVirtualCamera _cinimachineVirtualCamera;
        [NaughtyAttributes.BoxGroup("KO")]
        [SerializeField] private float _KO_HowLongUntilTimeContinues = 2.0f;

        [NaughtyAttributes.BoxGroup("KO")]
        [SerializeField]
        [FMODUnity.EventRef]
        private string    _sfx_KO;


        /// <summary>
        /// Argument to CallAnnouncer: fight selects the VS intro, finish the KO outro.
        /// </summary>
        public enum enumAnnouncer
        {
            fight,
            finish
        }


        private void Awake()
        {
            mUI = GetComponent<Image>();
            mAnimator = GetComponent<Animator>();
            // The camera offset may appear after this object, so registration waits in its own
            // coroutine rather than running once in Awake.
            StartCoroutine(CoWaitForOffset());
        }
        /// <summary>
        /// Polls every half second of real time, so the search keeps going while Time.timeScale is
        /// 0, then passes this announcer to the CameraOffset_UIBossFightAnnouncer it finds through
        /// Init.
        /// </summary>
        IEnumerator CoWaitForOffset()
        {
            while (FindObjectOfType<CameraOffset_UIBossFightAnnouncer>() == null)
            {
                yield return new WaitForSecondsRealtime(0.5f);
            }

            var cameraOffset = FindObjectOfType<CameraOffset_UIBossFightAnnouncer>();
            if (cameraOffset != null)
            {
                cameraOffset.Init(this);
            }
            else
            {
                Debug.LogError("Missing CameraOffset_UIBossFightAnnouncer. please add to 'CM vcam1'");
            }
        }
        /// <summary>
        /// Sends the announcer type to the VS or KO sequence; any value outside the enum does
        /// nothing.
        /// </summary>
        public void CallAnnouncer(enumAnnouncer whatToCall)
        {
            switch (whatToCall)
            {
                case enumAnnouncer.fight:
                    PlayVS();
                    break;
                case enumAnnouncer.finish:

                    PlayKO();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hides mGo_Fight after fTimeToPlay seconds. Time only adds up on frames where
        /// Time.timeScale is above 0, and unscaled delta is used, so a slowed game still counts
        /// real seconds while a paused one holds the count. With fTimeToPlay 5 and a 1-second pause
        /// partway through, the object hides after about 6 real seconds.
        /// </summary>
        IEnumerator DisplayMessage()
        {
            float fTimePassed = 0;
            while (fTimePassed < fTimeToPlay)
            {
                // It's game execution time but we want this to countdown even if the Game is Paused
                // So we're going to make it countdown Real-time.
                if (Time.timeScale <= 0)
                {
                    yield return null;
                    continue;
                }

                fTimePassed += Time.unscaledDeltaTime;
                yield return null;
            }

            if (mGo_Fight != null)
            {
                mGo_Fight.SetActive(false);
            }
        }
        private void Start()
        {

        }

        private void Update()
        {
        }

        private void FixedUpdate()
        {
        }

        /// <summary>
        /// Skips one frame before sampling the animator, loops until the value CurrentNormalizeTime
        /// reports goes past 1, then shows the post-battle portraits.
        /// </summary>
        IEnumerator PlayOutro()
        {
            yield return null;
            Debug.Log("PlayOutroStart");
            while (mAnimator.CurrentNormalizeTime() <= 1)
            {
                yield return new WaitForEndOfFrame();
                Debug.Log("PlayOutro = " + mAnimator.CurrentNormalizeTime());
                yield return null;
            }
            Debug.Log("PlayOutroFinish");

            //for EndingGame
            ForcePortraits();
        }

        /// <summary>
        /// Starts the post-battle portrait scene if one is found in the scene; otherwise it logs an
        /// error and nothing plays.
        /// </summary>
        public void ForcePortraits()
        {
            var tempPost = FindObjectOfType<PostBossBattleSceneWithPortraits>();
            if (tempPost != null)
            {
                tempPost.ForcePlay();
            }
            else
            {
                Debug.LogError("No Portraits");
            }
        }
        /// <summary>
        /// Raises OnOutroScreenFilledUp; with no subscriber it does nothing.
        /// </summary>
        public void _ANIMATION_OnOutroScreenFilledUp()
        {
            if (OnOutroScreenFilledUp != null)
            {
                OnOutroScreenFilledUp();
            }
        }


        #region Start VS

        /// <summary>
        /// Pauses time, picks the single or multi VS effect and fills its portrait and name slots,
        /// draws it above other content, freezes players and fades the HUD, then hands the unpause
        /// to _CoWaitUntilVFXFinish_VS.
        /// </summary>
        private void PlayVS()
        {
            _PlayingVS = true;

            //Pause the Game
            _OldTimeScale = Time.timeScale;
            Time.timeScale = 0;

            //Make the VFX UI
            GameObject vfx_To_Display = null;
            // The multi layout is used only when more than one player is alive; one alive player
            // or none gets the single layout.
            if (PlayerManager.Instance.GetNumberOfAlivePlayers() > 1)
                vfx_To_Display = _vfx_VS_Multi;
            else
                vfx_To_Display = _vfx_VS_Single;



            Player p1 = null;
            Player p2 = null;


            // Search for playable player
            p1 = PlayerManager.Instance.PlayerOne;
            // Without PlayerOne, PlayerTwo takes the first slot and p2 stays null, so the second
            // slot is filled only when both players exist.
            if (p1 == null)
            {
                p1 = PlayerManager.Instance.PlayerTwo;
            }
            else
            {
                p2 = PlayerManager.Instance.PlayerTwo;
            }

            if (p1 == null)
            {
                Debug.LogError("THERE ARE NO PLAYERS!");
            }

            // search for the boss
            currBoss = null;
            // Scans every enemy and keeps the last BossBaseEntity in the list, because the loop
            // does not stop at the first match.
            List<CombatEntity> _allBossCombatEntity = CombatEnitityMainManager.GetInstance().GetListOfCombatEntity(TeamType.Enemy);
            for (int i = 0; i < _allBossCombatEntity.Count; i++)
            {
                if (_allBossCombatEntity[i] is BossBaseEntity)
                {
                    currBoss = _allBossCombatEntity[i] as BossBaseEntity;
                }
            }

            if (currBoss == null)
            {
                Debug.LogError("THERE ARE NO BOSSES!");
            }

            // get all Particle System
            ParticleSystem[] allParticleSystem = vfx_To_Display.GetComponentsInChildren<ParticleSystem>(true);
            ParticleSystem refPortPlayer1 = null, refNamePlayer1 = null, refPortPlayer2 = null, refNamePlayer2 = null, refPortPlayerBoss = null, refNamePlayerBoss = null;
            // Slots are matched by particle-system name; a slot with no matching child stays null.
            GetParticleSystem(allParticleSystem, ref refPortPlayer1, ref refNamePlayer1, ref refPortPlayer2, ref refNamePlayer2, ref refPortPlayerBoss, ref refNamePlayerBoss);

            // set their material
            VS_CharData tempCharData = GetCharData(p1.ClassName);
            // Portrait materials go on the systems whose names end in _Base and name materials on
            // the others; the second player and boss slots are set only when those entities were
            // found.
            refPortPlayer1.GetComponent<ParticleSystemRenderer>().material = tempCharData._material_Port;
            refNamePlayer1.GetComponent<ParticleSystemRenderer>().material = tempCharData._material_Name;
            if (p2 != null)
            {
                tempCharData = GetCharData(p2.ClassName);
                refPortPlayer2.GetComponent<ParticleSystemRenderer>().material = tempCharData._material_Port;
                refNamePlayer2.GetComponent<ParticleSystemRenderer>().material = tempCharData._material_Name;
            }
            if (currBoss != null)
            {
                tempCharData = GetCharData(currBoss.ClassName);
                refPortPlayerBoss.GetComponent<ParticleSystemRenderer>().material = tempCharData._material_Port;
                refNamePlayerBoss.GetComponent<ParticleSystemRenderer>().material = tempCharData._material_Name;
            }


            // play VFX
            vfx_To_Display.SetActive(true);

            // set the sorting order to ATOP
            RalleLio.SortProxy[] t = vfx_To_Display.GetComponentsInChildren<RalleLio.SortProxy>();
            // Every SortProxy under the effect gets priority 999 and an updateTarget(null) call,
            // the same treatment PlayKO gives the KO effect.
            for (int i = 0; i < t.Length; i++)
            {
                t[i].sortPriority = 999;
                t[i].updateTarget(null);
            }

            // Make sure that the Players Freeze
            CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(false);

            // FadeInHUD in _CoWaitUntilVFXFinish_VS reverses this fade.
            UI_HUDManager.Instance.FadeOutHUD();

            // The wait has to be in real time: with timeScale at 0, a scaled wait would never end.
            StartCoroutine(_CoWaitUntilVFXFinish_VS());
        }
        /// <summary>
        /// After _VS_TimeOnScreen real seconds it restores play. The time scale goes to 1 rather
        /// than to _OldTimeScale, both VS layouts are hidden whichever one was shown, controls come
        /// back, the HUD fades in and the boss plays phase-change audio 0.
        /// </summary>
        IEnumerator _CoWaitUntilVFXFinish_VS()
        {
            yield return new WaitForSecondsRealtime(_VS_TimeOnScreen);
            //Resume the Game
            Time.timeScale = 1;

            _vfx_VS_Single.SetActive(false);
            _vfx_VS_Multi.SetActive(false);

            //Make sure that the Players unFreeze
            CombatEnitityMainManager.GetInstance().EnableControlsOnAllPlayers(true);
            UI_HUDManager.Instance.FadeInHUD();


            // Now that we are Finished (restart)
            if (currBoss != null)
            {
                currBoss.PlayPhaseChangeAudio(0);
            }

            _PlayingVS = false;
        }
        /// <summary>
        /// Sorts the VS effect's particle systems into six slots by name. The prefix
        /// Swap_Right_Boss_, Swap_Left_Player_1_ or Swap_Left_Player_2_ picks the character, and a
        /// name ending in _Base is the portrait while any other ending is the name. When several
        /// systems match one slot the last in the array wins; names with none of the prefixes are
        /// ignored.
        /// </summary>
        private void GetParticleSystem(ParticleSystem[] allParticleSystem, ref ParticleSystem refPortPlayer1, ref ParticleSystem refNamePlayer1, ref ParticleSystem refPortPlayer2, ref ParticleSystem refNamePlayer2, ref ParticleSystem refPortPlayerBoss, ref ParticleSystem refNamePlayerBoss)
        {
            for (int i = 0; i < allParticleSystem.Length; i++)
            {
                string szParticleName = allParticleSystem[i].name;
                if (szParticleName.StartsWith("Swap_Right_Boss_"))
                {
                    if (szParticleName.EndsWith("_Base"))
                    {
                        refPortPlayerBoss = allParticleSystem[i];
                    }
                    else
                    {
                        refNamePlayerBoss = allParticleSystem[i];
                    }
                }
                else if (szParticleName.StartsWith("Swap_Left_Player_1_"))
                {
                    if (szParticleName.EndsWith("_Base"))
                    {
                        refPortPlayer1 = allParticleSystem[i];
                    }
                    else
                    {
                        refNamePlayer1 = allParticleSystem[i];
                    }
                }
                else if (szParticleName.StartsWith("Swap_Left_Player_2_"))
                {
                    if (szParticleName.EndsWith("_Base"))
                    {
                        refPortPlayer2 = allParticleSystem[i];
                    }
                    else
                    {
                        refNamePlayer2 = allParticleSystem[i];
                    }
                }
            }
        }
        /// <summary>
        /// Returns the first _VS_CharData entry whose _name equals szName ignoring case, so a
        /// ClassName of Foo matches an entry named foo; with no match it logs the lowercased name
        /// and returns null.
        /// </summary>
        private VS_CharData GetCharData(string szName)
        {
            szName = szName.ToLower();
            for (int i = 0; i < _VS_CharData.Length; i++)
            {
                if (_VS_CharData[i]._name.ToLower() == szName)
                {
                    return _VS_CharData[i];
                }
            }

            Debug.LogErrorFormat("Cannot find {0}", szName);
            return null;
        }

        #endregion

        #region Start KO
        public bool IsPlayingKO()
        {
            return _PlayingKO;
        }
        /// <summary>
        /// Marks the KO as running and records the gameplay virtual camera's orthographic size and
        /// its ratio to _MaxOrthographicSize; with no virtual camera under GameplayCamera, both
        /// fields keep their earlier values.
        /// </summary>
        public void PlayKo_ZoomInCamera()
        {
            _PlayingKO = true;
            _cinimachineVirtualCamera = Singleton<GameplayCamera>.instance.GetComponentInChildren<CinemachineVirtualCamera>();
            if (_cinimachineVirtualCamera != null)
            {
                _OldOrthographicSize = _cinimachineVirtualCamera.m_Lens.OrthographicSize;
                _ScaleOfOrthographicSize = _cinimachineVirtualCamera.m_Lens.OrthographicSize / _MaxOrthographicSize;
            }
        }
        /// <summary>
        /// Pauses time, shows the KO effect above other content, plays the KO sound if one is set,
        /// and starts _CoWaitUntilVFXFinish2 to resume.
        /// </summary>
        private void PlayKO()
        {
            _PlayingKO = true;

            //Pause the Game
            _OldTimeScale = Time.timeScale;
            Time.timeScale = 0;

            _vfx_KO.SetActive(true);

            // set the sorting order to ATOP
            RalleLio.SortProxy[] t = _vfx_KO.GetComponentsInChildren<RalleLio.SortProxy>();
            for (int i = 0; i < t.Length; i++)
            {
                t[i].sortPriority = 999;
                t[i].updateTarget(null);
            }

            // SFX
            if (!string.IsNullOrEmpty( _sfx_KO))
                RCGAudio.instance.PlayOneShot(_sfx_KO);

            StartCoroutine(_CoWaitUntilVFXFinish2());
        }
        /// <summary>
        /// Checks once per frame while the KO effect object stays active, which still happens at
        /// timeScale 0, then resumes time at 1 and clears _PlayingKO.
        /// </summary>
        private IEnumerator _CoWaitUntilVFXFinish()
        {
            while (_vfxObject_KO != null && _vfxObject_KO.Vfx != null && _vfxObject_KO.Vfx.activeSelf == true)
            {
                yield return null;
            }
            //Resume the Game
            Time.timeScale = 1;

            _PlayingKO = false;
        }
        /// <summary>
        /// Holds the pause for _KO_HowLongUntilTimeContinues real seconds, resumes time at 1, then
        /// leaves the KO effect up for 2 more real seconds while play continues; with the default
        /// 2.0 the effect is visible for about 4 seconds.
        /// </summary>
        IEnumerator _CoWaitUntilVFXFinish2()
        {
            //wait till its up
            yield return new WaitForSecondsRealtime(_KO_HowLongUntilTimeContinues);
            //Resume the Game
            Time.timeScale = 1;
            yield return new WaitForSecondsRealtime(2);

            _vfx_KO.SetActive(false);
            _PlayingKO = false;
        }

        /// <summary>
        /// Keeps a destroyed announcer from leaving the game paused: during a KO the time scale
        /// saved by PlayKO is restored, and otherwise it is forced to 1.
        /// </summary>
        private void OnDestroy()
        {
            if (_PlayingKO)
            {
                Time.timeScale = _OldTimeScale;
            }
            else
            {
                Time.timeScale = 1;
            }
        }

        #endregion
    }
}
