/*
 * Draws the meter as child images found once in Awake, lighting each frame those whose index is at
 * or below bars times value/max.
 */
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;

public class UI_Meter_Stamina : UI_Meter
{
	[Header("Stamina Meter")]
	[SerializeField] Transform _barsParent;
	Image[] _bars;

	private void Awake() 
	{
		_bars = new Image[_barsParent.childCount];
		for(int i = 0; i < _bars.Length; i++)
		{
			_bars[i] = _barsParent.GetChild(i).GetComponent<Image>();
		}
	}

	protected override void Update()
	{
		base.Update();
		// With 5 bars at 0.5 this gives 2.5, lighting bars 0 to 2. At zero it becomes -1 so no bar
		// lights, since index 0 would otherwise pass i <= 0.
		float currentStamina = _bars.Length * (_value / _maxValue);

		if (Mathf.Approximately(currentStamina, 0f)) currentStamina = -1f;

		for (int i = 0; i < _bars.Length; i++)
		{
			_bars[i].enabled = (i <= currentStamina);
		}
	}
}
