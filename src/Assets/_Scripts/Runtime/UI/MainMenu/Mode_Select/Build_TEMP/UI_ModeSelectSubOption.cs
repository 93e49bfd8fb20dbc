/*
 * Highlights one of two child choices, each an Image whose first child holds a TextMeshPro text.
 * SelectOption enables only the chosen image and gives its text the selected colour and size,
 * giving the other the unselected ones, and can optionally scale both texts. References are
 * gathered in Awake, or lazily on first use if SelectOption runs earlier.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_ModeSelectSubOption : MonoBehaviour
{
    [SerializeField]
    bool _disableOnAwake;

    [SerializeField]
    Color _selectedColor = Color.black;
    [SerializeField]
    Color _unselectedColor = Color.black;
    [SerializeField]
    float _selectedTextSize;
    [SerializeField]
    float _unselectedSize;

    Image[] _choiceImages;
    TextMeshProUGUI[] _choiceTexts;

    public void SelectOption(int _option, bool _doSpecialScaling = false, float _scaleSelected = 1f, float _scaleUnselected = 1f)
    {
        if (_choiceImages == null)
            GetChildImages();
        for (int i = 0; i < _choiceImages.Length; ++i)
        {
            _choiceImages[i].enabled = (i == _option);
            _choiceTexts[i].color = (i == _option) ? _selectedColor : _unselectedColor;
            _choiceTexts[i].fontSize = (i == _option) ? _selectedTextSize : _unselectedSize;
            if (_doSpecialScaling)
            {
                // With _scaleSelected 1.2, the chosen text gets a uniform scale of 1.2 and the
                // other gets _scaleUnselected.
                float _scale = i == _option ? _scaleSelected : _scaleUnselected;
                _choiceTexts[i].rectTransform.localScale = new Vector3(_scale, _scale, _scale);
            }
        }
    }

    protected void GetChildImages()
    {
        // Fixed at two entries, so the object needs at least two children, each with a child text,
        // and SelectOption loops over exactly these two.
        _choiceImages = new Image[2];
        _choiceTexts = new TextMeshProUGUI[2];
        _choiceImages[0] = transform.GetChild(0).GetComponent<Image>();
        _choiceImages[1] = transform.GetChild(1).GetComponent<Image>();
        _choiceTexts[0] = _choiceImages[0].transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        _choiceTexts[1] = _choiceImages[1].transform.GetChild(0).GetComponent<TextMeshProUGUI>();
    }

    protected void Awake()
    {
        GetChildImages();
    }
}
