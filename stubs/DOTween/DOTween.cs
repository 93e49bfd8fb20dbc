// Stand-in for DG.Tweening.DOTween (DOTween): creates tweens and advances every live tween once a frame on the player loop.
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new ValueTweener<float>(getter, setter, endValue, duration, (s, e, t) => s + (e - s) * t));
        }

        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            // Only the alpha moves: the colour's other channels are read back each step.
            return Add(new ValueTweener<Color>(getter, setter, new Color(0f, 0f, 0f, endValue), duration, (s, e, t) =>
            {
                Color c = getter();
                c.a = s.a + (e.a - s.a) * t;
                return c;
            }));
        }

        // Types a text: the end text's first characters replace the start text's as the tween advances.
        internal static Tweener ToText(DOGetter<string> getter, DOSetter<string> setter, string endValue, float duration)
        {
            return Add(new ValueTweener<string>(getter, setter, endValue ?? string.Empty, duration, (s, e, t) =>
            {
                s = s ?? string.Empty;
                int n = (int)System.Math.Round(e.Length * t);
                return e.Substring(0, n) + (s.Length > n ? s.Substring(n) : string.Empty);
            }));
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            // Re-subscribing each time keeps the hook alive across PlayerLoopDriver.Reset.
            PlayerLoopDriver.FrameUpdate -= Update;
            PlayerLoopDriver.FrameUpdate += Update;
            PlayerLoopDriver.SceneReset -= Clear;
            PlayerLoopDriver.SceneReset += Clear;
            tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween)
        {
            tween.active = false;
            tween.isPlaying = false;
            tweens.Remove(tween);
        }

        static void Update()
        {
            foreach (Tween tween in tweens.ToArray())
            {
                // A tween that throws is killed alone, as DOTween does; the others go on.
                try
                {
                    tween.Advance(tween.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    Remove(tween);
                }
            }
        }

        static void Clear()
        {
            foreach (Tween tween in tweens.ToArray())
            {
                Remove(tween);
            }
        }
    }
}
