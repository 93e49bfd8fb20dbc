/*
 * Holds an inspector reference to a floor object and has no behavior.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using NaughtyAttributes;

public class DEBUG_Quest_MallEntrance_ToggleFloor : MonoBehaviour {

	[SerializeField]
	GameObject _floor;
}
