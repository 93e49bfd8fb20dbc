/*
 * Moves a cursor through a tree of entries, keeping the list on screen plus a stack of the entries
 * opened to reach it. The top list is the inspector's start entries, copied once, plus any entries
 * added at run time. Each move unhovers the old entry before it changes the list or index, then
 * hovers the new one. Nothing reads the pad until Enable has run, which also puts the cursor back
 * on the first top entry. A stick direction acts only on the frame it first passes 0.3, so holding
 * it steps once.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

// Drives the debug menu with player one's pad: up/down moves through the entries of the open level, Jump selects
// (opening an entry's own entries), SpecialAttack backs out, left/right changes a number's increment.
public class UI_DebugMenu_InputSystem : MonoBehaviour
{
	/// <summary>
	/// Read only once, when TopSelectables first copies it; later additions go to the copy.
	/// </summary>
	[SerializeField] private List<UI_DebugMenu_InputSelectable> _startSelectables = new List<UI_DebugMenu_InputSelectable>();

	/// <summary>
	/// Built lazily from _startSelectables, so run-time additions never change the serialized list.
	/// </summary>
	private List<UI_DebugMenu_InputSelectable> _topSelectables;
	/// <summary>
	/// Kept so RemoveAddedSelectables can take exactly these off the top list and destroy them.
	/// </summary>
	private List<UI_DebugMenu_InputSelectable> _addedSelectables = new List<UI_DebugMenu_InputSelectable>();
	private List<UI_DebugMenu_InputSelectable> _currentSelectables;
	/// <summary>
	/// The top entry's Selectables is the current list; an empty stack means the top level is
	/// shown.
	/// </summary>
	private Stack<UI_DebugMenu_InputSelectable> _openedSelectables = new Stack<UI_DebugMenu_InputSelectable>();
	private int _currentIndex;
	/// <summary>
	/// The previous frame's direction (-1, 0 or 1), compared so that a held stick moves only once.
	/// </summary>
	private int _lastVerticalDir;
	private int _lastHorizontalDir;
	private bool _enabled;

	private List<UI_DebugMenu_InputSelectable> TopSelectables {
		get {
			if (_topSelectables == null) {
				_topSelectables = new List<UI_DebugMenu_InputSelectable>(_startSelectables);
			}
			return _topSelectables;
		}
	}

	private UI_DebugMenu_InputSelectable Hovered {
		get {
			// Null before the first ResetMenu or when the list is empty (index 0, count 0).
			if (_currentSelectables == null || _currentIndex >= _currentSelectables.Count) {
				return null;
			}
			return _currentSelectables[_currentIndex];
		}
	}

	public void ResetMenu() {
		Hover(false);
		_openedSelectables.Clear();
		_currentSelectables = TopSelectables;
		_currentIndex = 0;
		Hover(true);
	}

	public void Enable() {
		_enabled = true;
		_lastVerticalDir = 0;
		_lastHorizontalDir = 0;
		ResetMenu();
	}

	public void Disable() {
		Hover(false);
		_enabled = false;
	}

	public void GoBack() {
		if (_openedSelectables.Count == 0) {
			return;
		}

		Hover(false);
		UI_DebugMenu_InputSelectable _closed = _openedSelectables.Pop();
		_currentSelectables = _openedSelectables.Count > 0 ? _openedSelectables.Peek().Selectables : TopSelectables;
		// IndexOf returns -1 if the closed entry is not in the parent list; Max then puts the
		// cursor on entry 0.
		_currentIndex = Mathf.Max(0, _currentSelectables.IndexOf(_closed));
		Hover(true);
	}

	// Removes (and destroys) the entries spawned for the debuggables, before they are spawned again.
	public void RemoveAddedSelectables() {
		// Unhover before the list changes, or Hovered would point at another entry, or at a
		// destroyed one.
		Hover(false);
		_openedSelectables.Clear();
		_currentSelectables = TopSelectables;
		for (int i = 0; i < _addedSelectables.Count; i++) {
			TopSelectables.Remove(_addedSelectables[i]);
			if (_addedSelectables[i] != null) {
				Destroy(_addedSelectables[i].gameObject);
			}
		}
		_addedSelectables.Clear();
		_currentIndex = 0;
	}

	public void AddToCurrentSelectables(UI_DebugMenu_InputSelectable _selectable) {
		_addedSelectables.Add(_selectable);
		TopSelectables.Add(_selectable);
	}

	private void Hover(bool _hovered) {
		if (Hovered != null) {
			Hovered.ToggleHover(_hovered);
		}
	}

	private void Select() {
		UI_DebugMenu_InputSelectable _selected = Hovered;
		if (_selected == null) {
			return;
		}

		// An entry with children opens them instead of calling its own Select.
		if (_selected.Selectables.Count > 0) {
			Hover(false);
			_openedSelectables.Push(_selected);
			_currentSelectables = _selected.Selectables;
			_currentIndex = 0;
			Hover(true);
		} else {
			_selected.Select();
		}
	}

	private void Update() {
		if (!_enabled) {
			return;
		}

		Rewired.Player _input = ReInput.players.GetPlayer(0);

		float _vertical = _input.GetAxis("MoveVertical");
		// Dead zone: an axis of 0.2 gives 0 and -0.8 gives -1.
		int _verticalDir = Mathf.Abs(_vertical) > 0.3f ? (int)Mathf.Sign(_vertical) : 0;
		if (_verticalDir != 0 && _verticalDir != _lastVerticalDir && _currentSelectables.Count > 0) {
			Hover(false);
			// Up (+1) moves to the previous index and wraps: with 4 entries at index 0, (0 - 1 +
			// 4) % 4 = 3.
			_currentIndex = (_currentIndex - _verticalDir + _currentSelectables.Count) % _currentSelectables.Count;
			Hover(true);
		}
		_lastVerticalDir = _verticalDir;

		float _horizontal = _input.GetAxis("MoveHorizontal");
		int _horizontalDir = Mathf.Abs(_horizontal) > 0.3f ? (int)Mathf.Sign(_horizontal) : 0;
		if (_horizontalDir != 0 && _horizontalDir != _lastHorizontalDir && Hovered != null) {
			UI_DebugMenu_ValueHolder _valueHolder = Hovered.GetComponent<UI_DebugMenu_ValueHolder>();
			// Only float values have an increment; right (+1) passes true.
			if (_valueHolder != null && _valueHolder.GetValue() is float) {
				_valueHolder.ChangeFloatIncrementAmount(_horizontalDir > 0);
			}
		}
		_lastHorizontalDir = _horizontalDir;

		// Jump wins, so a SpecialAttack press on the same frame is ignored.
		if (_input.GetButtonDown("Jump")) {
			Select();
		} else if (_input.GetButtonDown("SpecialAttack") && Hovered != null) {
			// Update does not pop _openedSelectables here; backing out is left to listeners of
			// OnDeselectProperty.
			Hovered.OnDeselectProperty.Invoke();
		}
	}
}
