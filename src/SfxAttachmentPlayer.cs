/*
 * Plays FMOD sounds at this object's position from animation events. Plain sounds fire once and
 * are forgotten. Tracked sounds are kept in a list and stopped immediately when the CombatEntity
 * is damaged or this object is destroyed.
 */
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;



public class SfxAttachmentPlayer : MonoBehaviour 
{
	private List<FMOD.Studio.EventInstance> _ListEventInstance;
	private CombatEntity _combatEntity;

	public void SfxAttachment_fmod(AnimationEvent animEvent) 
	{
		if (animEvent != null) 
		{
			RCGAudio.instance.PlayOneShot (animEvent.stringParameter, transform.position);	
		}
	}

	public void Start()
	{
		_combatEntity = GetComponent <CombatEntity> ();
		// Subscribes only when a CombatEntity with an Fsm is present; otherwise damage never stops
		// the tracked sounds.
		if (_combatEntity != null && _combatEntity.Fsm != null)
		{
			_combatEntity.OnEntityDamaged += this.StopAllSound;
		}
	}

	public void OnDestroy()
	{
		if (_combatEntity != null && _combatEntity.Fsm != null)
		{
			StopAllSound ();
			_combatEntity.OnEntityDamaged -= this.StopAllSound;
		}
		
	}

	public void SfxAttachment_fmod_PlayUntilGetHit(AnimationEvent animEvent)
	{
		if (animEvent != null)
		{
			if (_ListEventInstance == null) 
			{
				_ListEventInstance = new List<FMOD.Studio.EventInstance>();
			}
			FMOD.Studio.EventInstance instance = RCGAudio.instance.CreateEventInstance (animEvent.stringParameter);
			instance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));
			_ListEventInstance.Add (instance);
			instance.start ();
			// Releasing right after start lets FMOD free the instance once it ends, while the
			// stored handle can still stop it.
			instance.release ();
		}
	}

	private void StopAllSound()
	{
		if (_ListEventInstance != null) 
		{
			for (int i = 0; i < _ListEventInstance.Count; i++)
			{
				_ListEventInstance[i].stop (FMOD.Studio.STOP_MODE.IMMEDIATE);
				_ListEventInstance[i].release ();
				
			}
			// Emptying the list makes the next damage or destroy stop only sounds started after
			// this point.
			_ListEventInstance.Clear ();
		}
	}
}
