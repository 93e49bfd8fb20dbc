/*
 * Animates a level-up panel in stages. A level bar slides in first, then one stat bar per changed
 * stat, each staggered. The panel then pulses until an outro timer closes it. OpenIndicator starts
 * CoOpenIndicator, which drives the slides and hands over to Update by setting _doOutroDelay and
 * _canPulse. Bar movement uses unscaled time, while the initial and staggered delays use scaled
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VALLARIA;

public class UI_LevelUpIndicator : MonoBehaviour
{
    [SerializeField] private Animator _animator;

    [NaughtyAttributes.BoxGroup("VFX")][SerializeField] private GameObject _VFX_levelUpText;
    [NaughtyAttributes.BoxGroup("VFX")][SerializeField] private Transform _VFX_lvelUpTextSpawnPosition;
    [NaughtyAttributes.BoxGroup("VFX")][SerializeField] private GameObject _VFX_levelUpBar;
    [NaughtyAttributes.BoxGroup("VFX")][SerializeField] private float _VFX_levelUpBarTime;

    [FMODUnity.EventRef][SerializeField] private string _levelUpSFX;

    [SerializeField] private float _showIndicatorDelay;

    /// <summary>
    /// Set when the last bar starts; Update then counts _outroDelayTime before closing.
    /// </summary>
    private bool _doOutroDelay;

    [SerializeField] private Sprite[] _backgroundSprites;
    [SerializeField] private Image _backgroundImage;

    [SerializeField] private RectTransform _levelBar;
    [SerializeField] private RectTransform[] _statBars;
    [SerializeField] private float _initialBarDelay;
    [SerializeField] private float _staggeredBarDelay;
    [SerializeField] private float _barIntroAnimationTime;
    [SerializeField] private AnimationCurve _barIntroAnimationCurve;
    [SerializeField] private float _barStartPositionX;
    [SerializeField] private float _barEndPositionX;
    [SerializeField] private float _pulseTime;
    [SerializeField] private float _outroDelayTime;

    // Bars
    private List<Transform> _allBars = new List<Transform>();
    /// <summary>
    /// Filled in Awake with the level bar first, then each stat bar, so text index 0 is the level
    /// and index k+1 belongs to _statBars[k].
    /// </summary>
    private List<TextMeshProUGUI> _allBarTexts = new List<TextMeshProUGUI>();

    private int _barDisplayCount;

    private bool _canPulse;
    private float _pulseTimer;
    private float _outroDelayTimer;

    /// <summary>
    /// True from the start of a showing until Update closes the panel; while set, new calls play
    /// only the sound.
    /// </summary>
    private bool _indicatorOpen;
    public int DEBUGBARCOUNT = 3;

    /// <summary>
    /// Puts every bar at the x the curve gives for time 0, the start of its slide-in.
    /// </summary>
    public void SetBarsClosed()
    {
        for (int i = 0; i < _allBars.Count; i++)
        {
            Vector3 temp = new Vector3(_allBars[i].localPosition.x, _allBars[i].localPosition.y, _allBars[i].localPosition.z);
            temp.x = Mathf.LerpUnclamped(_barStartPositionX, _barEndPositionX, _barIntroAnimationCurve.Evaluate(0f));
            _allBars[i].localPosition = temp;
        }
    }

    public void OpenIndicator(int _currentLevel, Dictionary<PlayerAttributeEnum, int> _changedStats)
    {
        // Skipped entirely while any loaded scene name contains "Cinematics" or "Credits".
        if (Singleton<SceneLoader>.instance.TotalScenesLoaded.Exists(x => (x.SceneName.Contains("Cinematics") || x.SceneName.Contains("Credits"))))
        {
            return;
        }
        else
        {
            StartCoroutine(CoOpenIndicator(_currentLevel, _changedStats));
        }
    }

    public void SpawnLevelUpTextVFX()
    {
        GameObject temp = Instantiate(_VFX_levelUpText, Vector3.zero, Quaternion.identity, _VFX_lvelUpTextSpawnPosition);
        temp.transform.localPosition = Vector3.zero;
    }

    private void OnFinalBarShown()
    {
        _doOutroDelay = true;
        _canPulse = true;
    }

    private IEnumerator CoOpenIndicator(int _currentLevel, Dictionary<PlayerAttributeEnum, int> _changedStats)
    {
        // Waits frame by frame while time is stopped, so the panel appears only once the game runs
        // again.
        while (Time.timeScale == 0) { yield return new WaitForEndOfFrame(); }

        yield return new WaitForSeconds(_showIndicatorDelay);
        // The sound plays before the open check, so an overlapping call still plays it but shows
        // nothing.
        RCGAudio.instance.PlayOneShot(_levelUpSFX, new Vector3());

        // If indicator is already playing, ignore.
        if (_indicatorOpen) { yield break; }

        _barDisplayCount = _changedStats.Count;

        // Needs at least one changed stat and no more than _backgroundSprites.Length; one stat
        // uses sprite 0.
        _backgroundImage.sprite = _backgroundSprites[_barDisplayCount - 1];

        _animator.SetTrigger("Open");
        _animator.ResetTrigger("Pulse");

        _indicatorOpen = true;

        _canPulse = false;
        _pulseTimer = 0;
        _outroDelayTimer = 0;

        SetBarsClosed();

        yield return new WaitForSeconds(_initialBarDelay);

        float timer = 0;
        bool vfxSpawned = false;
        // Clamping makes the last step land exactly on ratio 1, so the bar ends at the curve's
        // final value. The VFX spawns once, on the first frame the ratio reaches
        // _VFX_levelUpBarTime.
        while (timer < _barIntroAnimationTime)
        {
            timer += Time.unscaledDeltaTime;
            timer = Mathf.Clamp(timer, 0, _barIntroAnimationTime);
            float ratio = timer / _barIntroAnimationTime;

            if (ratio >= _VFX_levelUpBarTime && vfxSpawned == false)
            {
                vfxSpawned = true;
                GameObject temp = Instantiate(_VFX_levelUpBar, Vector3.zero, Quaternion.identity, _levelBar.transform);
                temp.transform.localPosition = Vector3.zero;
            }

            Vector3 tempPos = new Vector3(_levelBar.localPosition.x, _levelBar.localPosition.y, _levelBar.localPosition.z);
            tempPos.x = Mathf.LerpUnclamped(_barStartPositionX, _barEndPositionX, _barIntroAnimationCurve.Evaluate(ratio));
            _levelBar.localPosition = tempPos;
            yield return new WaitForEndOfFrame();
        }

        // Set Texts
        _allBarTexts[0].text = "Lvl " + _currentLevel;

        PlayerAttributeEnumAbrev abrev = PlayerAttributeEnumAbrev.SP;
        int idx = 1;
        foreach (KeyValuePair<PlayerAttributeEnum, int> pair in _changedStats)
        {
            // Casts through the int value, so the two enums must list attributes in the same
            // order; a pair mapped to SP with value 2 reads "SP +2".
            abrev = (PlayerAttributeEnumAbrev)((int)pair.Key);
            _allBarTexts[idx].text = abrev.ToString() + " +" + pair.Value;
            idx++;
        }

        // Display bars
        for (int i = 0; i < _barDisplayCount; i++)
        {
            // Each bar runs its own slide, and the next one starts _staggeredBarDelay scaled
            // seconds later.
            StartCoroutine(CoShowBar(i));
            yield return new WaitForSeconds(_staggeredBarDelay);
        }

        // Called once the last bar has started, not finished, so pulsing and the outro countdown
        // overlap its slide.
        OnFinalBarShown();
    }

    private IEnumerator CoShowBar(int i)
    {
        float timer = 0;
        bool vfxSpawned = false;
        while (timer < _barIntroAnimationTime)
        {
            timer += Time.unscaledDeltaTime;
            timer = Mathf.Clamp(timer, 0, _barIntroAnimationTime);
            float ratio = timer / _barIntroAnimationTime;

            if (ratio >= _VFX_levelUpBarTime && vfxSpawned == false)
            {
                vfxSpawned = true;
                GameObject temp = Instantiate(_VFX_levelUpBar, Vector3.zero, Quaternion.identity, _statBars[i].transform);
                temp.transform.localPosition = Vector3.zero;
            }

            Vector3 tempPos = new Vector3(_statBars[i].localPosition.x, _statBars[i].localPosition.y, _statBars[i].localPosition.z);
            tempPos.x = Mathf.LerpUnclamped(_barStartPositionX, _barEndPositionX, _barIntroAnimationCurve.Evaluate(ratio));
            _statBars[i].localPosition = tempPos;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Both timers use unscaled time. Pulse fires each time the pulse timer passes _pulseTime, and
    /// once _outroDelayTime elapses the panel closes and can open again.
    /// </summary>
    private void Update()
    {
        if (_doOutroDelay)
        {
            _outroDelayTimer += Time.unscaledDeltaTime;

            if (_outroDelayTimer >= _outroDelayTime)
            {
                _canPulse = false;
                _indicatorOpen = false;

                _animator.SetTrigger("Close");

                _doOutroDelay = false;
            }
        }

        if (_canPulse)
        {
            _pulseTimer += Time.unscaledDeltaTime;
            if (_pulseTimer > _pulseTime)
            {
                _animator.SetTrigger("Pulse");
                _pulseTimer = 0;
            }
        }
    }

    private void Awake()
    {
        _allBars.Add(_levelBar);
        _allBarTexts.Add(_levelBar.GetComponentInChildren<TextMeshProUGUI>());
        for (int i = 0; i < _statBars.Length; i++)
        {
            _allBars.Add(_statBars[i]);
            _allBarTexts.Add(_statBars[i].GetComponentInChildren<TextMeshProUGUI>());
        }

        SetBarsClosed();
    }

    /// <summary>
    /// Each enable clears pending Pulse and Open triggers and sends the animator toward Close.
    /// </summary>
    private void OnEnable()
    {
        _animator.ResetTrigger("Pulse");
        _animator.ResetTrigger("Open");
        _animator.SetTrigger("Close");

        // Clear out particles that did not time out while the indicator was inactive
        ParticleTimeout[] particles = GetComponentsInChildren<ParticleTimeout>();
        for (int i = 0; i < particles.Length; i++)
        {
            Destroy(particles[i].gameObject);
        }
    }
}
