using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class UI_Saving : Singleton<UI_Saving>, IAssetable
{
    private const float MinShowTime = 1f;

    [SerializeField]
    private float _fadeTime = 0.3f;
    
    private CanvasGroup _canvasGroup;
    private float _showTimer;
    private bool _hidePending;
    private Tween _tween;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        _canvasGroup = GetComponentInChildren<CanvasGroup>();
    }

    void Start()
    {
        PersistentData.Instance.RegisterPreSaveAction(Show);
        PersistentData.Instance.RegisterPostSaveAction(Hide);
        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        if (PersistentData.HasInstance)
        {
            PersistentData.Instance.DeregisterPreSaveAction(Show);
            PersistentData.Instance.DeregisterPostSaveAction(Hide);
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        _canvasGroup.alpha = 0f;
        if (_tween != null && _tween.IsPlaying())
        {
            _tween.Kill();
        }
        _tween = _canvasGroup.DOFade(1f, _fadeTime).SetUpdate(true);
        _showTimer = MinShowTime;
        _hidePending = false;
    }

    public void Hide()
    {
        if (_showTimer <= 0f)
        {
            ExecuteHideAnim();
        }
        else
        {
            _hidePending = true;
        }
    }

    private void ExecuteHideAnim()
    {
        if (_tween != null && _tween.IsPlaying())
        {
            _tween.Kill();
        }
        _tween = _canvasGroup.DOFade(0f, _fadeTime).SetUpdate(true).OnComplete(FinishHide);
        _hidePending = false;
    }

    private void FinishHide()
    {
        gameObject.SetActive(false);
    }

    private void Update()
    {
        _showTimer -= Time.unscaledDeltaTime;

        if (_showTimer <= 0f && _hidePending)
        {
            ExecuteHideAnim();
        }
    }
}
