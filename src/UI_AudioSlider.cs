/*
 * Shows a 0–100 value on a UI slider and switches a group of graphics between selected and
 * deselected looks. Awake fixes the slider range, so callers of SetSliderValue work in 0–100.
 * ToggleSelect recolors the plain graphics and the bar and turns the shadows on or off. The two
 * inspector buttons call ToggleSelect for previewing.
 */
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;

public class UI_AudioSlider : MonoBehaviour 
{
    [SerializeField]
    private Graphic _barGraphic;

    [SerializeField]
    [ReorderableList]
    private Graphic[] _plainGraphics;

    [SerializeField]
    private Shadow[] _shadows;

    [SerializeField]
    private Slider _slider;

    [SerializeField]
    private Color _selectedBarColor = Color.white;
    
    [SerializeField]
    private Color _selectedColor = Color.white,

                  _deselectedColor = Color.black;

    public void SetSliderValue(float _value)
    {
        // The Slider clamps to the 0–100 range set in Awake, so 150 shows as 100.
        _slider.value = _value;
    }

    public void ToggleSelect(bool _selected)
    {
        for (int _i = 0; _i < _plainGraphics.Length; _i++)
        {
            // The bar is recolored only inside this loop, so with an empty _plainGraphics array it
            // keeps its current color.
            if (_selected) { _plainGraphics[_i].color = _selectedColor; _barGraphic.color = _selectedBarColor; }
            else { _plainGraphics[_i].color = _deselectedColor; _barGraphic.color = _deselectedColor; }
        }

        for (int _i = 0; _i < _shadows.Length; _i++)
        {
            if (_selected) { _shadows[_i].enabled = true; }
            else { _shadows[_i].enabled = false; }
        }
    }

    protected void Awake()
    {
        _slider.minValue = 0;
        _slider.maxValue = 100;
    }

    [Button]
    protected void ToggleSelected()
    {
        ToggleSelect(true);
    }

    [Button]
    protected void ToggleDeselected()
    {
        ToggleSelect(false);
    }
}
