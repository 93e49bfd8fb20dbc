/*
 * Stores one FMOD event path, picked in the inspector, empty by default.
 */
using UnityEngine;
using FMODUnity;

public class SfxAttachmentData_fmod : MonoBehaviour {
	
	[FMODUnity.EventRef]
    public string m_fmodEvent = string.Empty;
}
