/*
 * Shows a single character message that pops in, stays for a set time, then slides and fades out
 * and destroys itself. Init sets the texts, caches components and starts a coroutine that soon
 * switches off the content size fitter and the vertical layout group. Update scales the message
 * along the start curves and counts its lifetime. Once the lifetime runs out or ForceClearMessage
 * is called, it moves the child rects and fades the canvas group until the clear animation ends.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_TextMessage : MonoBehaviour
{
    [BoxGroup("References")]
    [SerializeField]
    private TextMeshProUGUI _characterName;

    [BoxGroup("References")]
    [SerializeField]
    private TextMeshProUGUI _characterMessage;

    [BoxGroup("References")]
    [SerializeField]
    private RectTransform _characterNameHolderRect;

    [BoxGroup("References")]
    [SerializeField]
    private RectTransform[] _childrenRects;

    [SerializeField]
    private float _timeAlive;

    [BoxGroup("Start Animation")]
    [SerializeField]
    private float _startAnimTime;
    [BoxGroup("Start Animation")]
    [SerializeField]
    private AnimationCurve _startAnimXScale;
    [BoxGroup("Start Animation")]
    [SerializeField]
    private AnimationCurve _startAnimYScale;
    [BoxGroup("Start Animation")]
    [SerializeField]
    private Vector2 _startAnimNameHeightMinMax;
    [BoxGroup("Start Animation")]
    [SerializeField]
    private AnimationCurve _startAnimNameHeightCurve;

    [BoxGroup("Clear Animation")]
    [SerializeField]
    private float _clearAnimTime;
    [BoxGroup("Clear Animation")]
    [SerializeField]
    private float _clearAnimPositionFactor;
    [BoxGroup("Clear Animation")]
    [SerializeField]
    private AnimationCurve _clearAnimPositionCurve;
    [BoxGroup("Clear Animation")]
    [SerializeField]
    private AnimationCurve _clearAnimAlphaCurve;

    private RectTransform _rect;
    private CanvasGroup _canvasGroup;
    private ContentSizeFitter _fitter;
    private VerticalLayoutGroup _layoutGroup;
    private float _startAnimTimer;
    private float _timeAliveTimer;
    private float _clearAnimTimer;
    /// <summary>
    /// ForceClearMessage sets this flag, which starts the clear animation on the next Update
    /// whatever lifetime remains.
    /// </summary>
    private bool _forceClear;

    public void ForceClearMessage()
    {
        _forceClear = true;
    }

    #region INIT
    public void Init(string _character, string _message)
    {
        _characterName.text = _character;
        _characterMessage.text = _message;

        _rect = GetComponent<RectTransform>();
        _canvasGroup = GetComponent<CanvasGroup>();
        _fitter = GetComponent<ContentSizeFitter>();
        _layoutGroup = GetComponent<VerticalLayoutGroup>();

        _startAnimTimer = 0f;
        _timeAliveTimer = 0f;

        StartCoroutine(CoDisableLayouts());
    }

    #endregion

    /// <summary>
    /// Waits so the layout components can size the message first, then disables them one after the
    /// other, which fixes the computed layout in place. This is skipped if the message has already
    /// faded to zero alpha.
    /// </summary>
    private IEnumerator CoDisableLayouts()
    {
        yield return new WaitForSeconds(.1f);
        if(_canvasGroup.alpha != 0)
        {
            _fitter.enabled = false;
            yield return new WaitForSeconds(.1f);
            _layoutGroup.enabled = false;
        }
    }

    private IEnumerator CoWaitDestroy()
    {
        yield return new WaitForSeconds(1f);
        Destroy(gameObject);
    }
    #region UPDATE_METHODS
    private void Update()
    {
        // Update can run before Init, so the components it needs are fetched here if they are
        // missing.
        if (_rect == null)
        {
            _rect = GetComponent<RectTransform>();
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        // The start animation uses unscaled time, so it plays even when Time.timeScale is zero.
        _startAnimTimer = Mathf.Min(_startAnimTimer + Time.unscaledDeltaTime, _startAnimTime);

        float _time = _startAnimTimer / _startAnimTime;

        Vector3 _newScale = Vector3.one;

        _newScale.x = _startAnimXScale.Evaluate(_time);
        _newScale.y = _startAnimYScale.Evaluate(_time);

        _rect.localScale = _newScale;

        // Lifetime uses scaled time, so it does not advance while Time.timeScale is zero; the
        // clamp keeps the clear condition true on every later frame.
        _timeAliveTimer = Mathf.Min(_timeAliveTimer + Time.deltaTime, _timeAlive);

        if (_timeAliveTimer >= _timeAlive || _forceClear)
        {
            _clearAnimTimer = Mathf.Min(_clearAnimTimer + Time.unscaledDeltaTime, _clearAnimTime);
            _time = _clearAnimTimer / _clearAnimTime;

            for(int i = 0; i < _childrenRects.Length; i++)
            {
                Vector2 _pos = _childrenRects[i].anchoredPosition;
                // Sets y outright rather than offsetting it. Example: factor 40 and curve value
                // 0.5 put every child at y 20.
                _pos.y = _clearAnimPositionFactor * _clearAnimPositionCurve.Evaluate(_time);
                _childrenRects[i].anchoredPosition = _pos;
            }

            // Once alpha reaches 0 it is no longer updated.
            if (_canvasGroup.alpha > 0)
                _canvasGroup.alpha = _clearAnimAlphaCurve.Evaluate(_time);

            if (_time >= 1)
                Destroy(this.gameObject);
        }
    }
    #endregion

    #region EDITOR_ONLY
    /// <summary>
    /// Inspector button that restarts the scale-in animation.
    /// </summary>
    [Button("Do Start Anim")]
    public void DoStartAnim()
    {
        _startAnimTimer = 0f;
    }
    #endregion
}
