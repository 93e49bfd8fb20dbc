using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// One entry of the debug menu. Selecting it opens its own entries (if it has any) or fires OnSelectProperty;
// backing out of it fires OnDeselectProperty.
public class UI_DebugMenu_InputSelectable : MonoBehaviour
{
	public UnityEvent OnSelectProperty = new UnityEvent();
	public UnityEvent OnDeselectProperty = new UnityEvent();

	[SerializeField] private GameObject _hoverHighlight;

	private List<UI_DebugMenu_InputSelectable> _selectables = new List<UI_DebugMenu_InputSelectable>();

	public List<UI_DebugMenu_InputSelectable> Selectables {
		get { return _selectables; }
	}

	public void AddSelectable(UI_DebugMenu_InputSelectable _selectable) {
		_selectables.Add(_selectable);
	}

	public void ToggleHover(bool _hovered) {
		if (_hoverHighlight != null) {
			_hoverHighlight.SetActive(_hovered);
		}

		UI_DebugMenu_ValueHolder _valueHolder = GetComponent<UI_DebugMenu_ValueHolder>();
		if (_valueHolder != null) {
			_valueHolder.ToggleSelected(_hovered);
		}
	}

	public void Select() {
		UI_DebugMenu_ValueHolder _valueHolder = GetComponent<UI_DebugMenu_ValueHolder>();
		if (_valueHolder != null) {
			_valueHolder.SetValue();
		}

		OnSelectProperty.Invoke();
	}
}
