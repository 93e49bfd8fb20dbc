using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class UI_CorruptSave : Singleton<UI_CorruptSave>, IAssetable
{
    private const float InputDelay = 1f;

    [SerializeField]
    private float _fadeTime = 0.3f;

    private CanvasGroup _canvasGroup;
    private Tween _tween;
    private float _oldUnscaledTime;
    
    private float _inputDelay;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        _canvasGroup = GetComponentInChildren<CanvasGroup>();
    }

    void Start()
    {
        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
    }

    public void Show()
    {
        Debug.Log("Showing Corrupted Save Data Dialog");
        gameObject.SetActive(true);
        _canvasGroup.alpha = 0f;
        if (_tween != null && _tween.IsPlaying())
        {
            _tween.Kill();
        }
        _tween = _canvasGroup.DOFade(1f, _fadeTime).SetUpdate(true);
        _oldUnscaledTime = Time.timeScale;
        Time.timeScale = 0f;

		_inputDelay = InputDelay;
    }

    public void Hide()
    {
        if (_tween != null && _tween.IsPlaying())
        {
            _tween.Kill();
        }
        _tween = _canvasGroup.DOFade(0f, _fadeTime).SetUpdate(true).OnComplete(FinishHide);
    }

    private void FinishHide()
    {
        gameObject.SetActive(false);
        Time.timeScale = _oldUnscaledTime;
    }

    private void Update()
    {
        _inputDelay -= Time.unscaledDeltaTime;

        if (_inputDelay <= 0f && GlobalInput.instance.ButtonDown(GlobalInput.Buttons.FaceAccept, GlobalInput.ControllerId.One))
        {
            Hide();
        }
    }
}
