/*
 * Slider meter that also prints an integer stat padded to two digits, so 7 shows as 07.
 */
using UnityEngine;
using TMPro;

public class UI_Meter_CharacterStat : UI_Meter_Special
{
	[SerializeField] TextMeshProUGUI _statValue;
	
	public void SetStatValue(int _value)
	{
		_statValue.text = string.Format("{0:00}", _value);
	}

}
