// Stand-in for DG.Tweening.TweenExtensions (DOTween): controls on a live tween; a killed tween ignores them.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static bool IsPlaying(this Tween t)
        {
            return t.active && t.isPlaying;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t.active && !t.completed)
            {
                t.isPlaying = true;
            }
            return t;
        }

        /// <summary>
        /// The includeDelay argument is ignored, since tweens in this stub have no delay.
        /// </summary>
        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            t.GoToStart();
        }

        public static void Complete(this Tween t)
        {
            t.GoToEnd();
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active)
            {
                return;
            }
            if (complete)
            {
                t.GoToEnd();
            }
            DOTween.Remove(t);
        }
    }
}
