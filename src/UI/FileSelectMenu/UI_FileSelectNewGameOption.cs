/*
 * Confirm option that recolors two groups of texts on hover. While hovered, the A group takes
 * _textColorA and the B group takes _textColorB; when not hovered, both groups turn
 * _textColorGray.
 */
using UnityEngine;
using TMPro;

public class UI_FileSelectNewGameOption : UI_ConfirmOption
{
    [SerializeField]
    private TextMeshProUGUI[] _aTexts = null;
    [SerializeField]
    private TextMeshProUGUI[] _bTexts = null;
    [SerializeField]
    private Color _textColorA = Color.white;
    [SerializeField]
    private Color _textColorB = Color.white;
    [SerializeField]
    private Color _textColorGray = Color.gray;

    public override void SetHovered(bool _isHovered)
    {
        for (int i = 0; i < _aTexts.Length; ++i)
        {
            _aTexts[i].color = _isHovered ? _textColorA : _textColorGray;
        }
        for (int i = 0; i < _bTexts.Length; ++i)
        {
            _bTexts[i].color = _isHovered ? _textColorB : _textColorGray;
        }
    }
}
