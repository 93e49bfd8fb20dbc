/*
 * Slides this UI element's anchored position from where it sits at Awake toward that spot plus an
 * offset, eased by a curve.
 */
using UnityEngine;

public class UI_RectMover : MonoBehaviour
{

    [SerializeField] private float _animationTime;
    [SerializeField] private AnimationCurve _animationCurve;
    [SerializeField] private Vector3 _moveAmount;
    [SerializeField] private bool _startOnAwake;

    private bool _canAnimate;
    private float _animationTimer;

    private Vector3 _startPosition;

    private RectTransform _rect;

    public void StartAnimation ()
    {
        _canAnimate = true;
        _animationTimer = 0f;
    }

    /// <summary>
    /// Rewinds the timer to the start position without enabling animation, so it shows only after
    /// StartAnimation.
    /// </summary>
    public void ResetAnimation ()
    {
        _animationTimer = 0f;
    }

    void Update()
    {
        if (!_canAnimate) return;

        // Unscaled time keeps the slide moving while Time.timeScale is zero.
        _animationTimer += Time.unscaledDeltaTime;

        float _timePercent = _animationTimer / _animationTime;

        _rect.anchoredPosition = Vector3.Lerp (_startPosition, _moveAmount, _animationCurve.Evaluate (_timePercent));
    }

    void Awake ()
    {
        _rect = GetComponent<RectTransform>();

        _startPosition = _rect.anchoredPosition;
        // Turns the offset into an absolute target: start (10,0) with offset (100,0) gives
        // (110,0).
        _moveAmount = _startPosition + _moveAmount;

        if (_startOnAwake) StartAnimation();
    }

}
