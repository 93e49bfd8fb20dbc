/*
 * Swaps scene objects while a dialog plays, then, once its voice-over ends, waits a set delay
 * before the door forces the player out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VALLARIA;

namespace VALLARIA
{
	public class MisuzuCutsceneChange : MonoBehaviour
	{
		public GameObject[] _AllToDisable;

		public GameObject[] _AllToEnable;

		public Door myDoor;

		public float _WaitTimeAfterDialogEnd = 3f;

		public void DialogIsPlaying()
		{
			// Disabling runs before enabling, so an object listed in both arrays ends up active.
			for(int i = 0; i < _AllToDisable.Length; i++)
			{
				_AllToDisable[i].SetActive(false);
			}

			for(int i = 0; i < _AllToEnable.Length; i++)
			{
				_AllToEnable[i].SetActive(true);
			}
		}

		void OnDestroy()
		{

		}

		public void OnCurrentDialogVOFinished_Callback()
		{
			StartCoroutine(CoWaitThenForceDoor()); 
		}

		IEnumerator CoWaitThenForceDoor()
		{
			// This uses scaled game time, so with the default of 3 the door call comes three game
			// seconds after the callback.
			yield return new WaitForSeconds(_WaitTimeAfterDialogEnd);

			myDoor.ForcePlayerLeave(1f, false);
		}
	}
}
