/*
 * When a player touches a floor, plays rumble, a world-space effect, a sound and the
 * OnPlayerHitFloor callback, then blocks repeats until the reset timer ends.
 */
using UnityEngine;
using System;
using System.Collections;
using quaveLia;
using RalleLio;

// used to play vfx on floor collision based on timer. Vfx spawned 'in world', i.e not attached to player.
public class Quest_MallEntrance_FloorTrigger : MonoBehaviour
{
	[SerializeField]
	float resetTimer = 1f;
	[SerializeField]
	GameObject collisionVFX = null;
	[SerializeField]
	bool alwaysPlayVFX = false;
	[SerializeField]
	bool _rumbleOnTrigger = true;
	[SerializeField, FMODUnity.EventRef]
	string _collisionSFX;

	public Action OnPlayerHitFloor = null;

	/// <summary>
	/// Static, so one hit on any floor blocks every instance until the timer resets, unless
	/// alwaysPlayVFX is set.
	/// </summary>
	private static bool _triggered = false;

	public void Trigger(VALLARIA.Player player)
	{
		if (player)
		{
			if (alwaysPlayVFX || !_triggered)
			{
				if (_rumbleOnTrigger)
				{
					Rumble.RumbleController(player.PlayerID, Singleton<RumbleDefs>.instance.EnvToySqueak);
				}

				if (collisionVFX)
				{
					VfxObject vfx;
					vfx = VfxManager.Get.PlayInWorld(collisionVFX, VfxManager.Flags.None, player.transform.position, true, player.CollisionShape);
					// The flag is set only when an effect prefab is assigned, so rumble alone
					// never starts the timer.
					_triggered = true;
					RCGAudio.instance.PlayOneShot(_collisionSFX);
					OnPlayerHitFloor();

					StartCoroutine(ResetTimer(resetTimer));
				}
			}
		}
	}

	private IEnumerator ResetTimer(float time)
	{
		yield return new WaitForSeconds(time);
		_triggered = false;
	}
	
	private void OnDestroy()
	{
		// Clearing the static flag here keeps it from staying true after the coroutine that would
		// reset it has been stopped.
		StopAllCoroutines();
		_triggered = false;
	}
}
