// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic, Image, RawImage, Text (Unity UI): hold colour, sprite, fill and text; nothing is drawn.
using System;
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color m_Color = Color.white;
        [SerializeField]
        private Material m_Material;

        // The CanvasRenderer's alpha that CrossFadeAlpha moves (the colour itself is left alone, as in Unity).
        private float _rendererAlpha = 1f;
        [NonSerialized]
        private Coroutine _fade;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual Material material
        {
            // Null when unset here, where Unity falls back to the default UI material.
            get { return m_Material; }
            set { m_Material = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            if (_fade != null)
            {
                StopCoroutine(_fade);
                _fade = null;
            }
            if (duration <= 0f || !isActiveAndEnabled)
            {
                // The alpha is kept in a private field that nothing else reads, so no fade shows
                // anywhere, unlike Unity's CanvasRenderer alpha.
                _rendererAlpha = alpha;
                return;
            }
            _fade = StartCoroutine(Fade(alpha, duration, ignoreTimeScale));
        }

        private IEnumerator Fade(float target, float duration, bool ignoreTimeScale)
        {
            float start = _rendererAlpha;
            float t = 0f;
            while (t < duration)
            {
                t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                _rendererAlpha = Mathf.Lerp(start, target, t / duration);
                yield return null;
            }
            _fade = null;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField]
        private Sprite m_Sprite;
        [SerializeField]
        private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        public void SetNativeSize()
        {
            RectTransform rt = rectTransform;
            if (m_Sprite != null && rt != null)
            {
                // Uses the sprite's pixel size directly, with none of the pixels-per-unit scaling
                // Unity applies.
                rt.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField]
        private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Rect uvRect
        {
            get { return m_UVRect; }
            set { m_UVRect = value; }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_Text = string.Empty;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }

    public class Shadow : UIBehaviour
    {
    }
}
