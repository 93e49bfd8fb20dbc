/*
 * Shows a signed money change on the attached text. Positive amounts use _positiveColor, negative
 * ones _negativeColor, and zero is white. The overload without arguments shows a fixed "No Money!"
 * in the negative colour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_Store_ChaChing : MonoBehaviour
{
    private TextMeshProUGUI _text;

    [SerializeField] private Color _negativeColor = Color.black;
    [SerializeField] private Color _positiveColor = Color.black;

    public void Init(float _amount) {
        _text = GetComponent<TextMeshProUGUI>();
        _text.color = _amount > 0 ? _positiveColor : _negativeColor;
        if(_amount == 0) {
            _text.color = Color.white;
        }
        float _sign = _amount;

        _amount = Mathf.Abs(_amount);

        string _toDisplay = _sign >= 0 ? "$" : "-$";

        // Whole amounts print with no decimals and others with two, after the sign is moved in
        // front of "$"; for example, 5 gives "$5" and -2.5 gives "-$2.50".
        _text.text = _amount % 1 != 0 ? _toDisplay + _amount.ToString("n2") : _toDisplay + _amount;
    }

    public void Init() {
        _text = GetComponent<TextMeshProUGUI>();
        _text.color = _negativeColor;
        _text.text = "No Money!";
    }
}
