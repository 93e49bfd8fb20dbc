/*
 * Animates a screen-lock effect made of four chains and a padlock, driven by a small state machine
 * held in _state. ShowChains begins the Intro: the chains appear at once, and Update sets the
 * padlock's Show trigger after _showLockDelay seconds. PlayLockSparks responds to the current
 * state: it plays the intro sparks and moves to Idle, plays the repeating idle sparks, or in Outro
 * plays the unlock burst and starts the staggered chain exit. HideChains enters Outro and only
 * sends the padlock its Exit trigger, so the chains leave on the next PlayLockSparks call. The
 * static Instance points at the most recently enabled copy and is cleared on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

//  New script that handles sound effects on the Chains and Screen Lock VFX Sequence
public class UI_ScreenLockChains : MonoBehaviour
{
    #region PUBLIC VARIABLES
    /// <summary>
    /// A full cycle runs IdleHidden → Intro (ShowChains) → Idle (first PlayLockSparks) → Outro
    /// (HideChains) → IdleHidden (PlayLockSparks during Outro).
    /// </summary>
    public enum ChainsStates { IdleHidden,
        Intro,
        Idle,
        Outro
    }
    /// <summary>
    /// These values index _chainAnimators directly, so that array must hold its animators in Top,
    /// Bottom, Left, Right order; for example, Left reads index 2.
    /// </summary>
    public enum ChainDirections { Top, Bottom, Left, Right }

    public static UI_ScreenLockChains Instance;
    #endregion

    #region PRIVATE VARIABLES

    [SerializeField] private UnityEngine.ParticleSystem _lockIntroSparksVFX;
    [SerializeField] private UnityEngine.ParticleSystem _lockSparksVFX;
    [SerializeField] private UnityEngine.ParticleSystem _lockUnlockVFX;

    [SerializeField, FMODUnity.EventRef]
    private string _lockAppearSFX;
    [SerializeField, FMODUnity.EventRef]
    private string _lockBreakSFX;
    [SerializeField] private Animator[] _chainAnimators;
    [SerializeField] private Animator _lockAnimator;
    [SerializeField] private float _showLockDelay;
    [SerializeField] private bool _showLockDeathCount;
    [NaughtyAttributes.ShowIf(nameof(_showLockDeathCount))]
    [SerializeField] private TextMeshProUGUI _lockDeathCountText;

    /// <summary>
    /// OnEnable resets this to IdleHidden, so re-enabling the object drops any cycle in progress.
    /// </summary>
    private ChainsStates _state = ChainsStates.IdleHidden;

    /// <summary>
    /// Seconds accumulated during Intro and compared with _showLockDelay; ShowChains resets it to
    /// zero.
    /// </summary>
    private float _showLockDelayTimer;
    private float _showLockSparkDelayTimer;

    /// <summary>
    /// Ensures the padlock's Show trigger fires once per ShowChains call, even though Update keeps
    /// running in Intro.
    /// </summary>
    private bool _showingLock;
    #endregion

    #region PUBLIC METHODS
    public void WobbleChain(ChainDirections _chainNumber) {
        // Only the Top chain also makes the padlock wobble; the other three wobble alone.
        _chainAnimators[(int)_chainNumber].SetTrigger("Wobble");
        if (_chainNumber == ChainDirections.Top){
            _lockAnimator.SetTrigger("Wobble");
        }
    }

    [NaughtyAttributes.Button]
    public void WobbleAllChains() {
        for (int i = 0; i < _chainAnimators.Length; i++) {
            _chainAnimators[i].SetTrigger("Wobble");
        }
        _lockAnimator.SetTrigger("Wobble");
    }

    [NaughtyAttributes.Button]
    public void PlayLockSparks() {
        // The first call after ShowChains uses the intro variant and moves to Idle, so every later
        // call plays the idle sparks until HideChains switches to Outro.
        switch (_state) {
            case ChainsStates.IdleHidden:
                break;
            case ChainsStates.Intro:
                _lockIntroSparksVFX.Play();
                _state = ChainsStates.Idle;
                break;
            case ChainsStates.Idle:
                _lockSparksVFX.Play();
                break;
            case ChainsStates.Outro:
                _lockUnlockVFX.Play();
                // The chains start leaving here, not in HideChains, and the state returns to
                // IdleHidden while the coroutine is still running.
                StartCoroutine(CoHideChains());
                _state = ChainsStates.IdleHidden;
                break;
        }
    }

    [NaughtyAttributes.Button]
    public void ShowChains() {
        _state = ChainsStates.Intro;
        _showLockDelayTimer = 0.0f;
        _showingLock = false;
        RCGAudio.instance.PlayOneShot(_lockAppearSFX, Vector3.zero);
        for (int i = 0; i < _chainAnimators.Length; i++) {
            // Clearing leftover Wobble and Exit triggers from an earlier cycle stops them firing
            // after Show. The padlock's own Show is not set here; Update sets it later.
            _chainAnimators[i].ResetTrigger("Wobble");
            _chainAnimators[i].ResetTrigger("Exit");
            _chainAnimators[i].SetTrigger("Show");
        }
        _lockAnimator.ResetTrigger("Wobble");
        _lockAnimator.ResetTrigger("Exit");
    }

    [NaughtyAttributes.Button]
    public void OnEnemyDied(float _completePercent) {
        // Thresholds give Damage_1 above 0.7, Damage_2 above 0.4 up to 0.7, and Damage_3 at or
        // below 0.4. For example, 0.55 gives "Damage_2", and exactly 0.7 also gives "Damage_2".
        var _trigger = "Damage_";
        if (_completePercent > 0.7) {
            _trigger += "1";
        }
        else if (_completePercent > 0.4) {
            _trigger += "2";
        }
        else if (_completePercent <= 0.4) {
            _trigger += "3";
        }
        _lockAnimator.ResetTrigger(_trigger);
        _lockAnimator.SetTrigger(_trigger);
    }

    [NaughtyAttributes.Button]
    public void HideChains(bool bPlaySound = true) {
        // Only the padlock gets Exit here; the chains wait for the Outro branch of PlayLockSparks.
        // Passing false breaks the lock without the sound.
        _state = ChainsStates.Outro;
        if (bPlaySound) {
            RCGAudio.instance.PlayOneShot(_lockBreakSFX, Vector3.zero);
        }

        _lockAnimator.ResetTrigger("Wobble");
        _lockAnimator.ResetTrigger("Show");
        for (int i = 0; i < _chainAnimators.Length; i++) {
            _chainAnimators[i].ResetTrigger("Wobble");
            _chainAnimators[i].ResetTrigger("Show");
        }
        _lockAnimator.SetTrigger("Exit");
    }
    #endregion

    #region COROUTINES
    private IEnumerator CoHideChains() {
        // The chains leave top first, then left and right together, then bottom, 0.075 s apart in
        // real time, so Time.timeScale does not change the stagger.
        _chainAnimators[(int)ChainDirections.Top].SetTrigger("Exit");
        yield return new WaitForSecondsRealtime(0.075f);
        _chainAnimators[(int)ChainDirections.Left].SetTrigger("Exit");
        _chainAnimators[(int)ChainDirections.Right].SetTrigger("Exit");
        yield return new WaitForSecondsRealtime(0.075f);
        _chainAnimators[(int)ChainDirections.Bottom].SetTrigger("Exit");
    }
    #endregion

    #region PRIVATE METHODS
    void ShowLock() {
        if (!_showingLock) {
            _showingLock = true;
            _lockAnimator.SetTrigger("Show");
        }
    }
    #endregion

    void Update() {
        switch (_state) {
            case ChainsStates.IdleHidden:
                break;
            case ChainsStates.Intro:
                if(!_showingLock) {
                    // This uses scaled time, so a time scale of 0 stalls the padlock reveal. With
                    // a 0.5 s delay at 60 fps, the reveal comes after about 30 frames.
                    _showLockDelayTimer += Time.deltaTime;
                    if(_showLockDelayTimer >= _showLockDelay) {
                        ShowLock();
                    }
                }
                break;
            case ChainsStates.Idle:
                break;
            case ChainsStates.Outro:
                break;
        }
    }

    private void OnEnable() {
        // The reference is replaced on every enable and cleared only in OnDestroy, not on disable.
        Instance = this;

        _state = ChainsStates.IdleHidden;
    }

    private void OnDestroy() {
        Instance = null;
    }

}
