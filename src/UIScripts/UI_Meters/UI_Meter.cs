/*
 * Eases a displayed value toward a target. SetValue takes the current display value as the start,
 * clamps the target to 0.._maxValue and restarts the timer. Update then moves _value along
 * _lerpCurve over _lerpTime seconds of unscaled time, and subclasses draw _value after
 * base.Update.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_Meter : MonoBehaviour
{
    [SerializeField] protected float _value; //The display value
	[SerializeField] protected float _lerpTime;
	[SerializeField] protected float _maxValue;
	[SerializeField] protected AnimationCurve _lerpCurve;

	public float Value { get { return _value; } }

	protected float _targetValue;
	protected float _startValue;
	protected float _lerpTimer;

	public void InitValues(float _current)
	{
		// Forces the range to 0..1, so callers pass fractions; 0.5 eases the meter to half.
		_maxValue = 1f;
		SetValue(_current);
	}

	public void SetValue(float _newValue)
	{	
		_startValue = _value;
		_targetValue = Mathf.Clamp(_newValue, 0f, _maxValue);
		_lerpTimer = 0f;
	}

	protected virtual void Update()
	{
		// The timer is not clamped, so the curve is evaluated past 1 after _lerpTime; easing stops
		// only when _value equals the target exactly.
		if (_value != _targetValue)
		{
			_lerpTimer += Time.unscaledDeltaTime;
			float lerpAlpha = _lerpTimer / _lerpTime;
			_value = Mathf.Lerp(_startValue, _targetValue, _lerpCurve.Evaluate(lerpAlpha));
		}
	}
}
