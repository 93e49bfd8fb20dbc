/*
 * Holds the worm head's trail effect and retires it. The controller moves this object's transform
 * directly and calls Burst once when the attack explodes; Burst stops every child particle system,
 * and Fade then waits out FadeDuration before destroying the object.
 */
using UnityEngine;
using System.Collections;
using NaughtyAttributes;

namespace VALLARIA
{
    public class YamadaWormChiHandler : MonoBehaviour
    {
        [BoxGroup("General Settings")]
        public TrailRenderer TrailRenderer;

        YamadaWormChiController m_WormChiController;
        GameObject m_WormChiObject;

        [BoxGroup("General Settings")]
        public string TrailMaterialColorProperty = "_Color";

        [BoxGroup("General Settings")]
        public float FadeDuration = 0.5f;

        /// <summary>
        /// Sets how long trail points persist behind the head; does nothing when no renderer is
        /// assigned.
        /// </summary>
        public void SetTrailDuration(float duration)
        {
            if (TrailRenderer)
            {
                TrailRenderer.time = duration;
            }
        }

        public void Burst()
        {
            var particles = GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particles.Length; ++i)
            {
                particles[i].Stop();
            }
            StartCoroutine(Fade(FadeDuration));
        }

        /// <summary>
        /// Durations of 0.1 seconds or less skip the wait and destroy at once; 0.5 counts down by
        /// deltaTime over roughly half a second of frames first.
        /// </summary>
        IEnumerator Fade(float duration)
        {
            if (duration > 0.1f)
            {
                float maxDuration = duration;
                float reciprocal = 1 / maxDuration;
                Color col = Color.white;
                float startingAlpha = col.a;
                while (duration > 0f)
                {
                    duration -= Time.deltaTime;
                    if (TrailRenderer)
                    {
                        col.a = Mathf.Lerp(startingAlpha, 0f, 1f - (duration / maxDuration));
                    }

                    yield return new WaitForEndOfFrame();
                }
            }
            Destroy(gameObject);
        }
    }
}
