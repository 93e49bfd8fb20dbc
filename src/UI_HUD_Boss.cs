/*
 * Shows a health-style bar for the first enemy that implements IBoss, using either a regular or a
 * final bar, and hides the HUD in the main menu or when no boss is found. Each time a scene
 * finishes loading, OnSceneLoaded finds the boss, resets the bar and sets the name. Update then
 * pushes the boss's stamina percentage into both fill masks every frame. Fades run on unscaled
 * time through a CanvasGroup, and a fade to zero deactivates the object. Portrait dialog events
 * fade the HUD out and back in, the announcer's outro event hides it, and a coroutine jitters a
 * RectTransform while shaking.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class UI_HUD_Boss : MonoBehaviour
{
    [SerializeField, BoxGroup("default")] private TextMeshProUGUI _nameText;
    [SerializeField, BoxGroup("default")] private Image _whiteOut;
    [SerializeField, BoxGroup("Normal Boss")] private DeformableImage _fillMask;
    [SerializeField, BoxGroup("Normal Boss")] private GameObject _GameObject_BarRegular;
    [SerializeField, BoxGroup("Normal Boss")] private RectTransform _recTransform_ShakeArea;
    /// <summary>
    /// Half-width of the random shake offset. DoShake doubles it on the x axis only.
    /// </summary>
    [BoxGroup("Normal Boss")]public float _fShakeIntensity;

    [SerializeField, BoxGroup("Final Boss")] private DeformableImage _fillMask_Final;
    [SerializeField, BoxGroup("Final Boss")] private GameObject _GameObject_BarFinal;
    /// <summary>
    /// Taken from this GameObject in Awake, so every fade needs a CanvasGroup on the same object.
    /// </summary>
    private CanvasGroup _canvasGroup;
    private CombatEntity _bossEntity;

    private UI_PortraitDialogSystem _portraitSystem;
    /// <summary>
    /// Handle of the running shake coroutine. Null means no shake is running, and StartShake relies
    /// on that to avoid starting a second one.
    /// </summary>
    Coroutine CoShake;

    private void Awake()
    {
        CoShake = null;
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    private void Start()
    {
        SceneLoader.instance.OnLoadingSceneFinished += OnSceneLoaded;
        VALLARIA.UI_BossFightAnnouncer.instance.OnOutroScreenFilledUp += Hide;
        // Called directly after subscribing so the scene that is already loaded when Start runs is
        // handled too, not only later loads.
        OnSceneLoaded();
    }

    Animator _Animator;
    public System.Action OnHudChange;

    private void OnSceneLoaded()
    {
        if (SceneManager.GetActiveScene().name == "MainMenu")
        {
            return;
        }

        FindBoss();
        // The HUD's active state follows whether a boss was found, so in a fight without a boss
        // the HUD stays hidden.
        gameObject.SetActive(_bossEntity != null);
        if (_bossEntity == null)
        {
            return;
        }

        // Every new scene starts on the regular bar at full.
        SwapToNormalHUD();
        SetPercentage(1f);
        string bossName = _bossEntity.ClassName;
        // A non-empty name override on a BossBaseEntity replaces the class name. An empty or null
        // override keeps ClassName.
        if (_bossEntity as VALLARIA.BossBaseEntity != null)
        {
            if (!string.IsNullOrEmpty((_bossEntity as VALLARIA.BossBaseEntity)._BossNameOverride))
            {
                bossName = (_bossEntity as VALLARIA.BossBaseEntity)._BossNameOverride;
            }
        }
        SetName(bossName);

        VALLARIA.StartSceneWithPortraits levelIntro = FindObjectOfType<VALLARIA.StartSceneWithPortraits>();
        // When a portrait intro is present and not skipped, the HUD is hidden at once.
        // OnPortraitsEnded fades it back in afterwards.
        if (levelIntro != null && !levelIntro.DEBUGSKIP)
        {
            Hide();
        }

        // Hide only fades over 0.01s, so the object is still active here and the subscription
        // coroutine still starts.
        if(gameObject.activeSelf)
            StartCoroutine(CoWaitForInstances());
    }

    /// <summary>
    /// Polls every end of frame until the dialog system exists, then subscribes to its portrait
    /// events. Each handler is removed before it is added so repeated scene loads leave one
    /// subscription each.
    /// </summary>
    IEnumerator CoWaitForInstances()
    {
        while (UI_DialogSystem.instance == null)
        {
            yield return new WaitForEndOfFrame();
        }
        _portraitSystem = UI_DialogSystem.instance.GetComponent<UI_PortraitDialogSystem>();
        if (_portraitSystem.OnPortraitsStarted != null)
        {
            _portraitSystem.OnPortraitsStarted -= OnPortraitsStarted;
        }
        _portraitSystem.OnPortraitsStarted += OnPortraitsStarted;

        if (_portraitSystem.OnPortraitsEnded != null)
        {
            _portraitSystem.OnPortraitsEnded -= OnPortraitsEnded;
        }
        _portraitSystem.OnPortraitsEnded += OnPortraitsEnded;
    }

    private void OnDestroy()
    {
        if (_portraitSystem != null && _portraitSystem.OnPortraitsStarted != null)
        {
            _portraitSystem.OnPortraitsStarted -= OnPortraitsStarted;
        }

        if (_portraitSystem != null && _portraitSystem.OnPortraitsStarted != null)
        {
            _portraitSystem.OnPortraitsEnded -= OnPortraitsEnded;
        }
        if(SceneLoader.instance != null)
        {
            SceneLoader.instance.OnLoadingSceneFinished -= OnSceneLoaded;
        }
        if (VALLARIA.UI_BossFightAnnouncer.HasInstance() && VALLARIA.UI_BossFightAnnouncer.instance.OnOutroScreenFilledUp != null)
        {
            VALLARIA.UI_BossFightAnnouncer.instance.OnOutroScreenFilledUp -= Hide;
        }
    }

    private void FindBoss()
    {
        List<CombatEntity> enemies = VALLARIA.CombatEnitityMainManager.GetInstance(true).GetListOfCombatEntity(TeamType.Enemy);

        foreach (CombatEntity entity in enemies)
        {
            // Only the first enemy that implements IBoss is taken. Any later bosses in the list
            // are ignored.
            if (entity as IBoss == null)
            {
                continue;
            }
            _bossEntity = entity;
            return;
        }
    }

    public void SetName(string bossName)
    {
        _nameText.text = bossName;
    }

    private void Update()
    {
        if (_bossEntity == null)
        {
            return;
        }
        // The cast holds because FindBoss only stores entities that implement IBoss.
        SetPercentage(((IBoss)_bossEntity).BossStaminaPercentage);
    }

    public void SetPercentage(float percentage)
    {
        // Both masks are updated so that whichever bar is active, or is swapped in later, shows
        // the current value.
        _fillMask.LerpPose(percentage);
        _fillMask_Final.LerpPose(percentage);
    }

    public void FadeIn()
    {
        Debug.Log($"UI_HUD_BOSS.FadeIn()");
        gameObject.SetActive(true);
        // FadeIn always starts from alpha 0, whatever the current alpha is.
        _canvasGroup.alpha = 0f;
        StartCoroutine(CoFadeHUD(1f, 0.5f));
    }

    public void FadeOut(float _fadeTime = 0.5f)
    {
        Debug.Log($"UI_HUD_BOSS.FadeOut()");
        _canvasGroup.alpha = 1f;
        StartCoroutine(CoFadeHUD(0f, _fadeTime));
    }

    public void Hide()
    {
        Debug.Log($"UI_HUD_BOSS.Hide()");
        FadeOut(0.01f);
    }

    /// <summary>
    /// Lerps from the current alpha toward the target using unscaled time, so the fade also runs
    /// while time is scaled or paused. Mathf.Lerp clamps t, so the final step lands exactly on the
    /// target. For example, a 0.5s fade at 60fps takes about 30 frames.
    /// </summary>
    IEnumerator CoFadeHUD(float _targetAlpha, float _duration)
    {
        float fadeTime = _duration;
        float timer = 0f;
        float startAlpha = _canvasGroup.alpha;
        while (timer <= fadeTime)
        {
            timer += Time.unscaledDeltaTime;
            _canvasGroup.alpha = Mathf.Lerp(startAlpha, _targetAlpha, timer / fadeTime);
            yield return new WaitForEndOfFrame();
        }
        if (_targetAlpha == 0f)
        {
            gameObject.SetActive(false);
        }
    }

    private void OnPortraitsStarted()
    {
        if (_bossEntity == null)
        {
            return;
        }
        if (gameObject.activeInHierarchy)
        {
            FadeOut();
        }
    }

    private void OnPortraitsEnded()
    {
        if (_bossEntity == null)
        {
            return;
        }
        // A defeated boss keeps the HUD hidden after the dialog ends.
        if (_bossEntity.Stamina <= 0 || _bossEntity.IsDead)
        {
            return;
        }
        FadeIn();
    }

    public void SwapToNormalHUD()
    {
        _GameObject_BarRegular.SetActive(true);
        _GameObject_BarFinal.SetActive(false);
    }

    /// <summary>
    /// Besides swapping bars and setting the fill, this restarts music through MusicManager and
    /// raises OnHudChange for listeners.
    /// </summary>
    public void SwapToFinalHUD(float fPercentage = 1.0f)
    {
        _GameObject_BarRegular.SetActive(false);
        _GameObject_BarFinal.SetActive(true);
        SetPercentage(fPercentage);

        MusicManager.instance.PlayLastMusic(0f);

        if (OnHudChange != null)
        {
            OnHudChange();
        }

    }

    public void StartShake(float fShakeIntencity)
    {
        // The intensity is updated even when a shake is already running, so calling again changes
        // the strength of the current shake.
        _fShakeIntensity = fShakeIntencity;

        if (CoShake == null)
        {
            CoShake = StartCoroutine(IEnumShake());
        }
    }

    public void EndShake()
    {
        if (CoShake != null)
        {
            StopCoroutine(CoShake);
            CoShake = null;
            // Stopping the shake resets the animator to "New State" and recentres the shake area
            // at the origin.
            _Animator = GetComponent<Animator>();
            _Animator.Play("New State");
            _recTransform_ShakeArea.anchoredPosition = new Vector2(0, 0);
        }
    }

    IEnumerator IEnumShake()
    {
        while(true)
        {
            DoShake();
            yield return new WaitForSeconds(0.02f);
        }
    }

    public void DoShake()
    {
        // For example, an intensity of 3 gives x in [-6, 6] and y in [-3, 3].
        float fX = Random.Range(-(_fShakeIntensity), (_fShakeIntensity));
        float fY = Random.Range(-(_fShakeIntensity), (_fShakeIntensity));
        _recTransform_ShakeArea.anchoredPosition = new Vector2(fX * 2, fY);
    }

    public void StartAnimationChangeToFinal()
    {
        _Animator = GetComponent<Animator>();
        // The animator is put into "New State" before "SwapToFinalBossHud" is played.
        _Animator.Play("New State");
        _Animator.Play("SwapToFinalBossHud");
    }
}
