/*
 * A UI entry for one credits section. It shows a localized title above a block of names, sizes the
 * title by whether names follow, and reports its lower edge for layout. Awake caches the
 * RectTransform, so Handle and GetHandleMinPosition work only after Awake has run.
 */
using System.Text;
using TMPro;
using UnityEngine;

public class UI_CreditsItem : MonoBehaviour
{    
    public RectTransform Handle { get; private set; }

    [SerializeField] private TextMeshProUGUI _titleText;
    [SerializeField] private TextMeshProUGUI _nameText;

    const int kSmallTitleSize = 36;
    const int kLargeTitleSize = 46;

    void Awake()
    {
        Handle = GetComponent<RectTransform>();
    }

    /// <summary>
    /// An empty title or a null or empty names array hides the matching text object. Each text
    /// object is touched only if it is assigned.
    /// </summary>
    public void SetCredits(string _title, string[] _names)
    {
        if (_titleText)
        {
            if (string.IsNullOrEmpty(_title))
            {
                _titleText.gameObject.SetActive(false);
            }
            else
            {
                _titleText.text = Singleton<Localizer>.instance.GetTranslatedKey(_title, FontType.KOMTITA_BlackOutline, ref _titleText);
                //This is a hack to get the translator to specifically for just this text in English for Japanese players
                if(_titleText.text.Contains("<English>"))
                {
                    //This uses Latin English instead of Japanese
                    var font = _titleText.font;
                    var mat = _titleText.material;
                    //Replace the English tag out and relocalize it to English, thus the words should now be English
                    _titleText.text = _titleText.text.Replace("<English>", string.Empty);
                    // The title's current font and material are passed by ref and overwritten with
                    // the English font asset for the same outline style.
                    Singleton<Localizer>.instance.GetFontAssetMaterial(LocalizationLanguages.English, FontType.KOMTITA_BlackOutline, ref font, ref mat);
                    _titleText.font = font;
                    _titleText.fontSharedMaterial = mat;
                }
                 
                _titleText.gameObject.SetActive(true);
            }
            // The title uses size 36 when names follow it and 46 when it stands alone. The size is
            // set even when the title is hidden.
            _titleText.fontSize = _names != null && _names.Length > 0 ? kSmallTitleSize : kLargeTitleSize;
        }

        if (_nameText)
        {
            if (_names == null || _names.Length <= 0)
            {
                _nameText.gameObject.SetActive(false);
            }
            else
            {
                var sb = new StringBuilder();
                // Every name is followed by a newline, so ["A","B"] becomes "A\nB\n", which
                // includes a trailing line break.
                for (int i = 0; i < _names.Length; ++i)
                {
                    sb.Append(_names[i]);
                    sb.Append('\n');
                }
                _nameText.text = sb.ToString();
                _nameText.gameObject.SetActive(true);
            }
        }
    }

    public Vector2 GetHandleMinPosition()
    {
        // Only y changes: it drops by the rect height. For example, an anchored y of -100 and a
        // height of 50 gives -150.
        return Handle.anchoredPosition - new Vector2(0, Handle.rect.height);
    }
}
