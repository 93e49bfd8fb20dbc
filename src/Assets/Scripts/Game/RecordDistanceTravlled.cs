/*
 * Adds up how far this object moves each frame and reports it per player ID to UI_TestBed. Start
 * disables the component when the test bed is off or no PlayerInput is found. Update only reports
 * when the position differs from the last frame. ResetPosition moves the reference point, so a
 * jump such as a teleport is not counted as distance.
 */
using UnityEngine;

namespace VALLARIA
{
	public class RecordDistanceTravelled : MonoBehaviour {
		private Transform _transform	=	null;
		private Vector3 _lastFramePos;
		private int _playerID;
		void Start ()
		{
			if( !UI_TestBed.Instance.IsEnabled )
			{
				this.enabled	=	false;
				return;
			}

			_transform = transform;
			_lastFramePos = _transform.position;
			PlayerInput pi = GetComponent<PlayerInput> ();
			if (pi == null) {
				Debug.LogError ("cannot find player input");
				enabled = false;
				return;
			}
			_playerID = pi.PlayerID;
		}
		
		// Update is called once per frame
		void Update () 
		{
			// Skipping unchanged frames avoids reporting zero distances.
			if(_lastFramePos!=_transform.position)
			{
				var distance	=	Vector3.Distance(_lastFramePos,_transform.position);
				UI_TestBed.Instance.AddDistance(_playerID,distance);
				_lastFramePos = _transform.position;
			}
		}

		public void ResetPosition()
		{
			_lastFramePos = _transform.position;
		}
	}
}
