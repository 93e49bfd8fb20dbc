using System.Collections.Generic;
using UnityEngine;

public class UI_DebugMenu_SceneOptionLoader : MonoBehaviour
{
	[SerializeField] private string _worldPrefix;
	[SerializeField] private GameObject _sceneLoader;
	[SerializeField] private GameObject _debugParameter;
	[SerializeField] private Transform _debugParameterSpawnParent;

	private List<GameObject> _spawnedParameters = new List<GameObject>();

	//spawn buttons for each scene
	//closes menu and loads when pressed menu
	[NaughtyAttributes.Button("Spawn Parameters")]
	public void SpawnParameters() {
		//delete spawned
		for (int i = 0; i < _spawnedParameters.Count; i--, i++) {
			if (_spawnedParameters[i] != null) {
				DestroyImmediate(_spawnedParameters[i]);
			}
			_spawnedParameters.RemoveAt(i);
		}

		//get scenes from scene manager
		//(should be worldscenes only when rn)
		SceneLoader.RCGScene[] _scenes = _sceneLoader.GetComponent<SceneLoader>().Scenes.ToArray();

		//spawn parameters
		GameObject _tempHolder = gameObject;
		for (int i = 0; i < _scenes.Length; i++) {
			if (_scenes[i].SceneName.ToLower().Contains(_worldPrefix.ToLower())) {
				_tempHolder = Instantiate(_debugParameter, Vector3.zero, Quaternion.identity, _debugParameterSpawnParent);
				_spawnedParameters.Add(_tempHolder);
				_tempHolder.GetComponent<UI_DebugMenu_ValueHolder>().Init(_scenes[i].SceneName, _scenes[i]);
				_tempHolder.name = _scenes[i].SceneName;
			}
		}
	}
}
