/*
 * Begin stops any running play, keeps an optional one-shot callback and starts CoPlay, which puts
 * the pose at 0 and then moves it forward each frame until AnimDuration has passed. CoPlay then
 * calls End, and End can also be called at any time to jump to the final pose. End fires the
 * serialized _onEnd first and then the one-shot callback. The callback is cleared before it runs,
 * so a callback that calls Begin again keeps its new callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

// Plays a short UI animation: moves and scales a transform from one pose to another over AnimDuration.
public class LerpTool : MonoBehaviour
{
    [SerializeField]
    private Transform _target = null;

    [SerializeField]
    private Vector3 _fromPosition = Vector3.zero;

    [SerializeField]
    private Vector3 _toPosition = Vector3.zero;

    [SerializeField]
    private Vector3 _fromScale = Vector3.one;

    [SerializeField]
    private Vector3 _toScale = Vector3.one;

    [SerializeField]
    private AnimationCurve _curve = null;

    [SerializeField]
    private bool _useUnscaledTime = true;

    [SerializeField]
    private UnityEvent _onEnd = null;

    public float AnimDuration = 0.25f;

    private Coroutine _playRoutine;
    private UnityEvent _onEndOnce;

    public bool IsPlaying { get; private set; }

    public void Begin()
    {
        Begin(null);
    }

    public void Begin(UnityEvent onEnd)
    {
        StopPlaying();
        _onEndOnce = onEnd;

        if (!isActiveAndEnabled)
        {
            // Coroutines cannot start on an inactive object, so the animation jumps straight to
            // its end pose and callbacks.
            End();
            return;
        }

        IsPlaying = true;
        _playRoutine = StartCoroutine(CoPlay());
    }

    public void End()
    {
        StopPlaying();
        SetAnimLerp(1f);

        // Copy and clear first, so a callback that restarts the animation does not lose the
        // callback it just set.
        UnityEvent onEndOnce = _onEndOnce;
        _onEndOnce = null;
        if (_onEnd != null)
        {
            _onEnd.Invoke();
        }
        if (onEndOnce != null)
        {
            onEndOnce.Invoke();
        }
    }

    public void SetAnimLerp(float lerp)
    {
        Transform target = _target != null ? _target : transform;
        // The curve's output goes through LerpUnclamped, so values outside 0..1 overshoot past
        // either pose.
        float t = _curve != null ? _curve.Evaluate(lerp) : lerp;

        target.localPosition = Vector3.LerpUnclamped(_fromPosition, _toPosition, t);
        target.localScale = Vector3.LerpUnclamped(_fromScale, _toScale, t);
    }

    private void StopPlaying()
    {
        if (_playRoutine != null)
        {
            StopCoroutine(_playRoutine);
            _playRoutine = null;
        }
        IsPlaying = false;
    }

    private IEnumerator CoPlay()
    {
        float time = 0f;
        SetAnimLerp(0f);

        while (time < AnimDuration)
        {
            yield return null;
            time += _useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            // Example: with AnimDuration 0.25 and frames of 0.1 s, t goes 0.4, 0.8, then 1, since
            // 0.3/0.25 is clamped. With AnimDuration 0 the loop never runs and End follows at
            // once.
            SetAnimLerp(Mathf.Clamp01(AnimDuration > 0f ? time / AnimDuration : 1f));
        }

        // Cleared before End, so End's StopPlaying does not try to stop the routine that is
        // calling it.
        _playRoutine = null;
        End();
    }
}
