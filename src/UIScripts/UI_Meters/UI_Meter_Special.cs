/*
 * After the base easing step each frame, the slider shows _value as a fraction of _maxValue; the
 * fill colour can be set separately.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Meter_Special : UI_Meter
{
    [SerializeField] Slider _slider;

    public void SetSliderColor(Color _color)
	{
		_slider.fillRect.GetComponent<Image>().color = _color;
	}

	protected override void Update()
	{
		base.Update();
		_slider.value = _value / _maxValue;
	}
}
