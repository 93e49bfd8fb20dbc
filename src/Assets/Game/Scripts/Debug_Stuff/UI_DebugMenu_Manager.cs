/*
 * Runs a pause-time debug menu. OpenMenu reruns the OnEnable setup, which finds every IDebuggable
 * in the scene, spawns one option row per object and registers each row with the input system. It
 * then gathers the rects of all child LayoutGroups. While the menu is open, time is frozen, the
 * state is Paused and Update rebuilds layouts every frame. The store buttons close the menu and
 * then show the shared store screen with the chosen Data_Store.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_DebugMenu_Manager : MonoBehaviour,IAssetable
{
	/// <summary>
	/// Set in OnEnable, so it points at the most recently enabled manager; UI_DebugMenu_ValueHolder
	/// uses it to close the menu before loading a scene.
	/// </summary>
	public static UI_DebugMenu_Manager Instance;

	public bool Open;

	[SerializeField] private RectTransform[] _contentRects;
	[SerializeField] private GameObject _menu;
	[SerializeField] private UI_DebugMenu_InputSystem _inputSystem;
	[SerializeField] private RectTransform _debuggableOptionSpawnParent;
	[SerializeField] private GameObject _debuggableOption;
	[SerializeField] private Data_Store _debugEquipStoreData;
	[SerializeField] private Data_Store _debugUseableStoreData;
	[SerializeField] private Data_Store _debugQuestItemsStoreData;
	[SerializeField] private Data_Store _debugMovesStoreData;

	private IDebuggable[] _IDebuggables;
	private Transform[] _IDebuggableTransforms;
	private Vector2 _debuggableOptionSpawnParentStartSize;

	public void Reset() {
		_inputSystem.ResetMenu();
	}

	[NaughtyAttributes.Button]
	public void OpenMenu() {
		// Calling OnEnable directly repeats discovery and spawning on every open, so any object
		// with IDebuggable that appeared since the last open gets a row.
		OnEnable();

		_inputSystem.Enable();

		GameState.CurrentState = GameStates.Paused;
		Time.timeScale = 0f;

		_menu.SetActive(true);
		Open = true;
	}
	[NaughtyAttributes.Button]
	public void CloseMenu() {
		for (int i = 0; i < 3; i++) {
			_inputSystem.GoBack();
		};

		_inputSystem.Disable();

		_menu.SetActive(false);
		Open = false;

		GameState.CurrentState = GameStates.Playing;
		Time.timeScale = 1f;
	}

	public void SkipToChapter(int index) {
		Singleton<ChapterManager>.instance.SkipToChapter(index);
	}

	public void OpenEquipStore() {
		OpenStore(_debugEquipStoreData);
	}

	public void OpenUseablesStore() {
		OpenStore(_debugUseableStoreData);
	}

	public void OpenQuestItemStore() {
		OpenStore(_debugQuestItemsStoreData);
	}

	public void OpenMovesStore() {
		OpenStore(_debugMovesStoreData);
	}

	protected void OpenStore(Data_Store _store) {
		CloseMenu();

		UI_StoreScreenV2.Instance.StoreDisplayData = _store;
		UI_StoreScreenV2.Instance.ShowStore();

		// CloseMenu has just set timeScale to 1 and the state to Playing, so both are set back to
		// paused for the store screen.
		Time.timeScale = 0f;
		GameState.CurrentState = GameStates.Paused;
	}


	protected void RebuildLayout() {
		for (int i = 0;i<_contentRects.Length;i++) {
			LayoutRebuilder.ForceRebuildLayoutImmediate(_contentRects[i]);
		}
	}
	protected void Update() {
		if (Open) {
			RebuildLayout();

			// The size becomes start plus (1,1) when the width is exactly 580, and the start size
			// otherwise. With a start of (580, 300) it flips between (581, 301) and (580, 300)
			// each frame. With any other start width it stays at the start size.
			_debuggableOptionSpawnParent.sizeDelta = _debuggableOptionSpawnParent.sizeDelta.x == 580f ? _debuggableOptionSpawnParentStartSize + Vector2.one : _debuggableOptionSpawnParentStartSize;
		}	
	}

	protected void OnEnable() {
		Instance = this;
		_debuggableOptionSpawnParentStartSize = _debuggableOptionSpawnParent.sizeDelta;
		GrabDebugs();
		SpawnDebugOptions();

		//setup content rects---
		LayoutGroup[] _contents = GetComponentsInChildren<LayoutGroup>();
		_contentRects = new RectTransform[_contents.Length];
		for (int i = 0; i < _contents.Length;i++) {
			_contentRects[i] = _contents[i].GetComponent<RectTransform>();
		}
	}

	protected void SpawnDebugOptions() {
		// Clears the selectables that the input system added on an earlier open, before the new
		// rows are registered.
		_inputSystem.RemoveAddedSelectables();

		//spawn debugs
		GameObject _tempHolder = gameObject;
		for (int i = 0; i < _IDebuggables.Length; i++) {
			_tempHolder = Instantiate(_debuggableOption, Vector3.zero,Quaternion.identity, _debuggableOptionSpawnParent);
			// Deselecting a row closes the whole menu, while the row's value holders get GoBack as
			// their deselect action.
			_tempHolder.GetComponent<UI_DebugMenu_Option>().Init(_IDebuggables[i],CloseMenu, _inputSystem.GoBack);
			//add into input system

			_inputSystem.AddToCurrentSelectables(_tempHolder.GetComponent<UI_DebugMenu_InputSelectable>());
		}
	}
	protected void GrabDebugs() {
		IList<IDebuggable> _found = InterfaceHelper.FindObjects<IDebuggable>();
		_IDebuggables = new IDebuggable[_found.Count];
		_IDebuggableTransforms = new Transform[_found.Count];
		for (int i = 0; i < _found.Count;i++) {
			_IDebuggables[i] = _found[i];
			// Each found IDebuggable must be a MonoBehaviour; otherwise the cast yields null and
			// .transform throws.
			_IDebuggableTransforms[i] = (_found[i] as MonoBehaviour).transform;
		}

		// Distinct drops repeated references, so an object found twice gets only one row.
		_IDebuggables = _IDebuggables.Distinct().ToArray();
		_IDebuggableTransforms = _IDebuggableTransforms.Distinct().ToArray();
	}
}
