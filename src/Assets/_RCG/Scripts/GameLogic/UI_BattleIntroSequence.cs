using UnityEngine;

// The banner played at the start of a battle room (PlayerManager waits for it to be loaded, then plays it).
public class UI_BattleIntroSequence : MonoBehaviour
{
	public static UI_BattleIntroSequence instance = null;

	[SerializeField] private Animator _animator;
	[SerializeField] private string _introStateName = "BattleIntro";
	[SerializeField] [FMODUnity.EventRef] private string _introSFX;

	public static void PlayIntro()
	{
		if (instance == null)
		{
			return;
		}

		instance._animator.Play(instance._introStateName, 0, 0f);
		if (!string.IsNullOrEmpty(instance._introSFX))
		{
			RCGAudio.instance.PlayOneShot(instance._introSFX, Vector3.zero);
		}
	}

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
