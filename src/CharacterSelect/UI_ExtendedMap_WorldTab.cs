/*
 * Shows one world tab as undiscovered, discovered or selected by choosing its background sprite
 * and label color from two flags. Both setters store their flag and redraw at once, and enabling
 * the tab localizes its label and redraws, so the two flags can be set in any order.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary> Placed on each world tab within extended map display to launch world specific information. </summary>
public class UI_ExtendedMap_WorldTab : MonoBehaviour
{
    [SerializeField]
    private Image           _backgroundImage;
    [SerializeField]
    private TextMeshProUGUI _worldText;

    [SerializeField]
    private Sprite          _undiscoveredBackground;
    [SerializeField]
    private Sprite          _discoveredBackground;
    [SerializeField]
    private Sprite          _selectedBackground;

    [SerializeField]
    private Color           _discoveredTextColor;
    [SerializeField]
    private Color           _selectedTextColor;

    [SerializeField]
    private string          _worldNameKey;

    private bool            _discovered;
    private bool            _selected;


    #region Update Functions

    public void UpdateDisplay()
    {
        _worldText.text = Localizer.instance.GetTranslatedKey(_worldNameKey, FontType.KOMTXTB, ref _worldText);

        // Selected wins over discovered: with discovered false and selected true the tab gets the
        // selected background and text color. Undiscovered and unselected gives a clear text
        // color, hiding the label.
        _backgroundImage.sprite = (_discovered) ? _discoveredBackground : _undiscoveredBackground;
        _backgroundImage.sprite = (_selected) ? _selectedBackground : _backgroundImage.sprite;

        _worldText.color = (_discovered) ? _discoveredTextColor : Color.clear;
        _worldText.color = (_selected) ? _selectedTextColor : _worldText.color;
    }

    public void SetDiscovered(bool _discovered)
    {
        this._discovered = _discovered;
        UpdateDisplay();
    }

    public void SetSelected(bool _selected)
    {
        this._selected = _selected;
        UpdateDisplay();
    }
    #endregion

    #region Unity Functions

    void OnEnable()
    {
        _worldText.text = Localizer.instance.GetTranslatedKey(_worldNameKey, FontType.KOMTXTB, ref _worldText);

        UpdateDisplay();
    }
    #endregion
}
