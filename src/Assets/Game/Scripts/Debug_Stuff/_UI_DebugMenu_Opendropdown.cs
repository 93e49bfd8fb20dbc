/*
 * Animates a dropdown open or shut. It resizes a mask and this object's own rect together, between
 * a minimum height and the container's height, following an animation curve over _openTime
 * seconds.
 */
using UnityEngine;

public class UI_DebugMenu_OpenDropdown : MonoBehaviour
{
	[NaughtyAttributes.BoxGroup("References")]
	[SerializeField] private RectTransform _mask;
	[NaughtyAttributes.BoxGroup("References")]
	[SerializeField] private RectTransform _container;

	[SerializeField] private float _openTime;

	[SerializeField] private AnimationCurve _openCurve;
	[SerializeField] private float _minHeight;

	private RectTransform _rect;

	private float _openTimer;
	private bool _open;

	[NaughtyAttributes.Button("Debug Toggle Open")]
	public void DebugToggleOpen() {
		_open = !_open;
	}

	public void ToggleDropdown(bool _openIt) {
		_open = _openIt;
	}

	private void Update() {
		// A zero or negative open time would divide by zero below, so the animation is skipped.
		if (_openTime <= 0f) {
			return;
		}

		//tick timer
		_openTimer += _open ? Time.unscaledDeltaTime : -Time.unscaledDeltaTime;
		_openTimer = Mathf.Clamp(_openTimer, 0f, _openTime);
		//calculate percent of timer
		float _percent = _openTimer / _openTime;
		//get nominal height from _container
		float _normalHeight = _container.sizeDelta.y;
		Vector2 _temp = _mask.sizeDelta;
		//set
		_temp.y = _normalHeight * _openCurve.Evaluate(_percent);
		_temp.y = Mathf.Clamp(_temp.y, _minHeight, _normalHeight);

		_mask.sizeDelta = _temp;
		_rect.sizeDelta = _temp;
	}

	private void Awake() {
		_rect = GetComponent<RectTransform>();
	}
}
