/*
 * Component holding one GameObject reference, _VfxToPlay, for assignment in the inspector.
 */
using UnityEngine;

public class VFX_ReplaceHitspek : MonoBehaviour
{
	public GameObject _VfxToPlay;
}
