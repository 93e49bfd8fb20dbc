/*
 * Pins this object to ground height every frame, after other updates have moved it.
 */
using UnityEngine;

namespace VALLARIA
{
	public class AboboRockShadowForceToZero : MonoBehaviour
	{
		Transform _transform;

		void Awake()
		{
			_transform = transform;
		}

		void LateUpdate()
		{
			Vector3 pos = _transform.position;
			pos.y = 0;
			_transform.position = pos;
		}
	}

}
