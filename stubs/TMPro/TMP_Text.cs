// Stand-in for TMPro.TMP_Text, TextMeshProUGUI, TextMeshPro (TextMeshPro): text components that hold their text, font and style.
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Only two of TextMeshPro's alignment values exist here, each with the number TextMeshPro
    /// gives it: the horizontal flag 1 plus the vertical flag 256 for top or 512 for middle.
    /// </summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Left = 513
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_text = string.Empty;
        [SerializeField]
        protected TMP_FontAsset m_fontAsset;
        [SerializeField]
        protected Material m_sharedMaterial;
        [SerializeField]
        protected float m_fontSize = 36f;
        [SerializeField]
        protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField]
        protected TMP_SpriteAsset m_spriteAsset;

        private Material m_fontMaterial;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        public virtual Material fontSharedMaterial
        {
            get { return m_sharedMaterial; }
            set { m_sharedMaterial = value; m_fontMaterial = null; }
        }

        // As in TMP, reading fontMaterial gives this text its own copy of the shared material.
        public virtual Material fontMaterial
        {
            get
            {
                if (m_fontMaterial == null && m_sharedMaterial != null)
                {
                    m_fontMaterial = new Material(m_sharedMaterial);
                }
                return m_fontMaterial;
            }
            set { m_fontMaterial = value; m_sharedMaterial = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        public TMP_SpriteAsset spriteAsset
        {
            get { return m_spriteAsset; }
            set { m_spriteAsset = value; }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public void SetText(StringBuilder sourceText)
        {
            text = sourceText == null ? string.Empty : sourceText.ToString();
        }

        // No mesh is built: the text is already held as set.
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
