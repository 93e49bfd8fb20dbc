/*
 * Holds one editable debug value of type boolean, float or scene and shows it as text. Init picks
 * the type from the runtime type of the given object. SetValue toggles the bool, adds the current
 * increment to the float, or closes the menu and loads the scene, then raises OnValueChanged and
 * redraws. ExecuteInEditMode lets Update refresh the _is flags in the editor, where ShowIf uses
 * them to show only the fields for the current type.
 */
using UnityEngine;
using TMPro;
using System;

[ExecuteInEditMode]
public class UI_DebugMenu_ValueHolder : MonoBehaviour
{
	[NaughtyAttributes.BoxGroup("References")]
	[SerializeField] private TextMeshProUGUI _valueNameText;

	[SerializeField] private string _parameterName;
	[SerializeField] private ValueHolderType _holderType;
	[NaughtyAttributes.ShowIf("_isBoolean")]
	[SerializeField] private bool _currentBooleanValue;
	[NaughtyAttributes.ShowIf("_isFloat")]
	[SerializeField] private float _currentFloatValue;
	[NaughtyAttributes.ShowIf("_isFloat")]
	[SerializeField] private TextMeshProUGUI _incrementHolder;
	[NaughtyAttributes.ShowIf("_isFloat")]
	[SerializeField] private float[] _incrementAmounts = new float[] {
		-1000f,-100f,-10f,-1f,-0.1f,-0.01f,0.01f,0.1f,1f, 10f, 100f,1000f
	};
	[NaughtyAttributes.ShowIf("_isFloat")]
	[SerializeField] private float _currentIncrement;
	[NaughtyAttributes.ShowIf("_isScene")]
	[SerializeField] private SceneLoader.RCGScene _currentSceneValue;
	private bool _isBoolean;
	private bool _isFloat;
	private bool _isScene;
	private int _currentIncrementIndex;

	//called when value is set and changed to update debuggable
	public Action OnValueChanged;

	/// <summary>
	/// Scene holders return null, so only boolean and float values reach a debuggable's hash.
	/// </summary>
	public object GetValue() {
		if (_isBoolean) {
			return _currentBooleanValue;
		} else if (_isFloat) {
			return _currentFloatValue;
		}
		return null;
	}

	public void Init(string _parameterName, object _parameter) {
		this._parameterName = _parameterName;

		// An object of any other type leaves _holderType at its serialized value.
		if (_parameter is bool) {
			_holderType = ValueHolderType.Boolean;
			_currentBooleanValue = (bool)_parameter;
		} else if (_parameter is float) {
			_holderType = ValueHolderType.Float;
			_currentFloatValue = (float)_parameter;
		} else if (_parameter is SceneLoader.RCGScene) {
			_holderType = ValueHolderType.Scene;
			_currentSceneValue = (SceneLoader.RCGScene)_parameter;
		}

		UpdateDisplay();
	}
	public void ChangeFloatIncrementAmount(bool _positive) {
		_currentIncrementIndex += _positive ? 1 : -1;
		// Clamping pins the index to 0..11. Pressing positive at 1000 stays at 1000, and pressing
		// negative at -1000 stays at -1000.
		_currentIncrementIndex = Mathf.Clamp(_currentIncrementIndex, 0, _incrementAmounts.Length - 1);

		//set current increment value
		_currentIncrement = _incrementAmounts[_currentIncrementIndex];
		_incrementHolder.text = _currentIncrement.ToString();
	}
	/// <summary>
	/// Writes all three values whatever the type, without redrawing and without raising
	/// OnValueChanged.
	/// </summary>
	public void SetCurrentValue(string _parameterName, bool _boolValue = false, float _floatValue = 0f, string _sceneName = "") {
		this._parameterName = _parameterName;
		_currentBooleanValue = _boolValue;
		_currentFloatValue = _floatValue;
		_currentSceneValue.SceneName = _sceneName;
	}
	public void SetValue() {
		//change value---
		switch (_holderType) {
			case ValueHolderType.Boolean:
				HandleBoolean();
				break;

			case ValueHolderType.Float:
				HandleFloat();
				break;

			case ValueHolderType.Scene:
				HandleScene();
				break;
		}

		// Raised after the change, so listeners read the new value through GetValue. For scenes it
		// fires after the load has been requested.
		if (OnValueChanged != null) {
			OnValueChanged();
		}

		UpdateDisplay();
	}

	public void ToggleSelected(bool _selected) {
		switch (_holderType) {
			case ValueHolderType.Boolean:
				//hide increment holder
				_incrementHolder.gameObject.SetActive(false);
				break;

			// Float holders show the increment label only while selected, and the step is reset to
			// 1 on each select and each deselect.
			case ValueHolderType.Float:
				//turn on increment holder based on select action
				_incrementHolder.gameObject.SetActive(_selected);
				//set increment back to 1
				_currentIncrement = 1f;
				_currentIncrementIndex = 6;
				break;

			case ValueHolderType.Scene:
				//hide incrememnt holder
				_incrementHolder.gameObject.SetActive(false);
				break;
		}

		UpdateDisplay();
	}


	private void UpdateDisplay() {
		//update text
		_valueNameText.text = _parameterName;
		//add colon if not a scene
		if (!_isScene) {
			_valueNameText.text += ": ";
		}

		switch (_holderType) {
			case ValueHolderType.Boolean:
				_valueNameText.text += _currentBooleanValue.ToString();
				break;

			case ValueHolderType.Float:
				_incrementHolder.text = _currentIncrement.ToString();
				_valueNameText.text += _currentFloatValue.ToString("F2");
				break;

			case ValueHolderType.Scene:
				_valueNameText.text += _currentSceneValue.ToString();
				break;
		}
	}

	private void HandleBoolean() {
		_currentBooleanValue = !_currentBooleanValue;
	}
	private void HandleFloat() {
		_currentFloatValue += _currentIncrement;
	}
	private void HandleScene() {
		//close menu
		UI_DebugMenu_Manager.Instance.CloseMenu();

		//set current scene
		Singleton<SceneLoader>.instance.ActiveScene = _currentSceneValue;

		//load active scene 
		Singleton<SceneLoader>.instance.LoadActiveScene(-1f);
	}

	private void Start() {
		switch (_holderType) {
			case ValueHolderType.Boolean:

				break;

			case ValueHolderType.Float:
				_incrementHolder.text = _currentIncrement.ToString();
				break;

			case ValueHolderType.Scene:

				break;
		}
	}

	private void Update() {
		// Recomputed every frame from _holderType, in edit mode too, so GetValue and UpdateDisplay
		// read the flags set by the last Update.
		_isBoolean = _holderType == ValueHolderType.Boolean;
		_isFloat = _holderType == ValueHolderType.Float;
		_isScene = _holderType == ValueHolderType.Scene;
	}

	public enum ValueHolderType {
		Boolean,
		Float,
		Scene
	}
}
