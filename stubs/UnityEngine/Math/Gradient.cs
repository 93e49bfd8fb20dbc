// Stand-in for UnityEngine.Gradient, GradientColorKey, GradientAlphaKey (Unity engine): color ramp blended between keys.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        // Unity's default gradient: white, opaque.
        [SerializeField]
        private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField]
        private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = (GradientColorKey[])colorKeys.Clone();
            m_AlphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
        }

        /// <summary>
        /// This stub always blends between keys. Unity's Gradient also has a Fixed mode that holds
        /// each key's color, which this stub lacks.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n && m_ColorKeys[i].time < time)
                {
                    i++;
                }
                if (i == 0)
                {
                    c = m_ColorKeys[0].color;
                }
                else if (i == n)
                {
                    c = m_ColorKeys[n - 1].color;
                }
                else
                {
                    GradientColorKey k0 = m_ColorKeys[i - 1];
                    GradientColorKey k1 = m_ColorKeys[i];
                    c = Color.Lerp(k0.color, k1.color, Mathf.InverseLerp(k0.time, k1.time, time));
                }
            }
            int m = m_AlphaKeys.Length;
            if (m > 0)
            {
                int j = 0;
                while (j < m && m_AlphaKeys[j].time < time)
                {
                    j++;
                }
                if (j == 0)
                {
                    c.a = m_AlphaKeys[0].alpha;
                }
                else if (j == m)
                {
                    c.a = m_AlphaKeys[m - 1].alpha;
                }
                else
                {
                    GradientAlphaKey a0 = m_AlphaKeys[j - 1];
                    GradientAlphaKey a1 = m_AlphaKeys[j];
                    c.a = Mathf.Lerp(a0.alpha, a1.alpha, Mathf.InverseLerp(a0.time, a1.time, time));
                }
            }
            else
            {
                c.a = 1f;
            }
            return c;
        }
    }
}
