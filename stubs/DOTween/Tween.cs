// Stand-in for DG.Tweening.Tween / Tweener (DOTween): a tween that moves a value from its start to its end over time.
using DG.Tweening.Core;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Unlike DOTween's Tween, this stub has no delays, loops or sequences, so each tween runs once
    /// from start to end.
    /// </summary>
    public abstract class Tween
    {
        internal float duration;
        internal float elapsed;
        internal Ease easeType = Ease.OutQuad;
        internal bool isIndependentUpdate;
        internal bool autoKill = true;
        internal bool active = true;
        internal bool isPlaying = true;
        internal bool started;
        internal bool completed;
        internal object target;
        internal TweenCallback onComplete;

        // Reads the start value (at the tween's first update, as DOTween does).
        internal abstract void Startup();

        // Sets the value at eased progress t (0 = start, 1 = end).
        internal abstract void Apply(float t);

        internal void Advance(float deltaTime)
        {
            if (!active || !isPlaying)
            {
                return;
            }
            if (target is UnityEngine.Object unityTarget && unityTarget == null)
            {
                DOTween.Remove(this);
                return;
            }
            if (!started)
            {
                Startup();
                started = true;
            }
            elapsed += deltaTime;
            if (elapsed >= duration)
            {
                GoToEnd();
                return;
            }
            Apply(EaseCurve.Evaluate(easeType, elapsed / duration));
        }

        internal void GoToEnd()
        {
            if (!active || completed)
            {
                return;
            }
            if (!started)
            {
                Startup();
                started = true;
            }
            elapsed = duration;
            Apply(1f);
            completed = true;
            isPlaying = false;
            if (onComplete != null)
            {
                onComplete();
            }
            if (autoKill)
            {
                DOTween.Remove(this);
            }
        }

        internal void GoToStart()
        {
            if (!active)
            {
                return;
            }
            if (started)
            {
                Apply(0f);
            }
            elapsed = 0f;
            completed = false;
            isPlaying = false;
        }
    }

    public abstract class Tweener : Tween
    {
    }

    // A tween of one value through a getter and a setter; lerp gives the value between start and end.
    internal sealed class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly T endValue;
        readonly System.Func<T, T, float, T> lerp;
        T startValue;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, System.Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override void Startup()
        {
            startValue = getter();
        }

        internal override void Apply(float t)
        {
            setter(lerp(startValue, endValue, t));
        }
    }
}
