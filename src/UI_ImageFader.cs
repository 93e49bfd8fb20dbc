/*
 * Fades a Graphic's alpha from 1 to 0 over _animationTime unscaled seconds, shaped by a curve,
 * once started.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ImageFader : MonoBehaviour
{
    [SerializeField]
    private float _animationTime;

    [SerializeField]
    private AnimationCurve _animationCurve;

    [SerializeField]
    private bool _startOnAwake;

    private bool _canAnimate;

    private float _animationTimer;

    private Graphic _image;

    public void StartAnimation()
    {
        _canAnimate = true;
        _animationTimer = 0f;
    }

    public void ResetAnimation()
    {
        // Restarts the fade from full alpha without changing whether animation is allowed.
        _animationTimer = 0f;
    }

    private void Update()
    {
        if (!_canAnimate)
        {
            return;
        }

        _animationTimer += Time.unscaledDeltaTime;

        // Normalized time is passed through the curve. For example, with _animationTime 2 and 1
        // second elapsed, the curve is sampled at 0.5; for a linear 0–1 curve that gives alpha
        // 0.5. The time keeps growing past 1 and the curve is still sampled there.
        float _newTime = _animationTimer / _animationTime;
        Color _newCol = _image.color;

        _newCol.a = Mathf.Lerp(1f, 0f, _animationCurve.Evaluate(_newTime));

        _image.color = _newCol;
    }

    private void Awake()
    {
        // The Graphic is fetched before a start-on-awake request, because Update reads it on every
        // frame while animating.
        _image = GetComponent<Graphic>();

        if (_startOnAwake)
        {
            StartAnimation();
        }
    }
}
