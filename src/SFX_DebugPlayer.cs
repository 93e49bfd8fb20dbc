/*
 * Exposes one inspector-selected FMOD event; its per-frame update does nothing.
 */
using UnityEngine;
using FMODUnity;
using VALLARIA;

public class SFX_DebugPlayer : MonoBehaviour 
{
	[SerializeField, EventRef]
	protected string _soundToPlay;

	void Update () {
		
	}
}
