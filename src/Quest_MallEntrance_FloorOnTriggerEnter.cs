using UnityEngine;

// Handles floor timer reset. Script on floor - calls function on floor script
public class Quest_MallEntrance_FloorOnTriggerEnter : MonoBehaviour
{
	[SerializeField]
	Quest_MallEntrance_FloorTrigger _floorTrigger = null;
	
	void OnTriggerEnter(Collider other)
	{
		VALLARIA.Player _tempPlayer = other.GetComponent<VALLARIA.Player>();
		// Ignores non-player colliders, and does nothing when no floor trigger is assigned.
		if (_tempPlayer && _floorTrigger)
		{
			_floorTrigger.Trigger(_tempPlayer);
		}
	}


}
