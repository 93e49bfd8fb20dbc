/*
 * Builds one debug menu row for an IDebuggable. Init titles the row with the object's name and
 * spawns a value holder for each debug property, seeded with the current value. The holders'
 * selectables are nested under the row's own selectable. Any holder change sends every holder's
 * value back to the debuggable at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class UI_DebugMenu_Option : MonoBehaviour
{
	[SerializeField] private Transform _valueHolderSpawnParent;
	[SerializeField] private GameObject _valueHolder;
	[SerializeField] private TextMeshProUGUI _titleText;

	private UI_DebugMenu_InputSelectable _selectable;

	private IDebuggable _debuggable;
	private List<UI_DebugMenu_ValueHolder> _valueHolders = new List<UI_DebugMenu_ValueHolder>();

	public void Init(IDebuggable _debug, UnityAction _closeMenu, UnityAction _onDeselectAction) {
		_titleText.text = (_debug as MonoBehaviour).name;
		_selectable = GetComponent<UI_DebugMenu_InputSelectable>();
		_selectable.OnDeselectProperty.AddListener(_closeMenu);


		_debuggable = _debug;

		//spawn value holders
		GameObject _tempHolder = gameObject;
		for (int i = 0; i < _debuggable.DebugProperties.Length; i++) {
			_tempHolder = Instantiate(_valueHolder, Vector3.zero, Quaternion.identity, _valueHolderSpawnParent);
			//setup value holder
			_valueHolders.Add(_tempHolder.GetComponent<UI_DebugMenu_ValueHolder>());
			_valueHolders[i].Init(_debuggable.DebugProperties[i], _debuggable.GetPropertyValue(_debuggable.DebugProperties[i]));
			_valueHolders[i].OnValueChanged += OnValueChanged;
			_valueHolders[i].GetComponent<UI_DebugMenu_InputSelectable>().OnDeselectProperty.AddListener(_onDeselectAction);
			_selectable.AddSelectable(_valueHolders[i].GetComponent<UI_DebugMenu_InputSelectable>());
		}
	}

	private void OnValueChanged() {
		//put the hashtable of the debug keys and debug values together and pass to debuggable
		Hashtable _hashTable = new Hashtable();
		// The hash carries the debuggable's data key, mapped to -1, alongside the values.
		// Hashtable.Add throws on a repeated key, so the DebugHashKeys must be distinct and must
		// differ from DebugDataKey.
		_hashTable.Add(_debuggable.DebugDataKey, -1);//append debug data key
		for (int i = 0;i<_valueHolders.Count;i++) {
			// DebugHashKeys[i] is paired with the holder built from DebugProperties[i], so both
			// arrays must list the properties in the same order.
			_hashTable.Add(_debuggable.DebugHashKeys[i], _valueHolders[i].GetValue());
			print(_valueHolders[i].GetValue());
		}
		_debuggable.UpdatePropertyValues(_hashTable);

	}
}
