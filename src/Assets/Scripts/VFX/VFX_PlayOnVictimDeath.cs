/*
 * Component holding a single GameObject reference, _VfxToPlay, assigned in the inspector.
 */
using UnityEngine;

public class VFX_PlayOnVictimDeath : MonoBehaviour
{
	public GameObject _VfxToPlay;
}
