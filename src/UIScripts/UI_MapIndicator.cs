/*
 * Shows a map notification. ShowIndicator plays particles and the Open animation, stores the scene
 * names to highlight, tells the phone to skip its next tutorial and shows a localized prompt for
 * the Start button. Update closes it after _autoCloseTime seconds, and CloseIndicator reverses
 * each step, leaving an empty list.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using NaughtyAttributes;

public class UI_MapIndicator : MonoBehaviour
{
	public static UI_MapIndicator Instance;

	[SerializeField] Animator _animator;
	[SerializeField] ParticleSystem _notificationParticles;
	[SerializeField] float _autoCloseTime;
	[SerializeField] ButtonPromptText _buttonPrompt;
	[SerializeField] TextMeshProUGUI _promptText;
	
	/// <summary>
	/// Null until the first ShowIndicator; the caller's list is stored by reference, not copied.
	/// </summary>
	List<string> _mapScenesToIndicate;
	public List<string> MapScenesToIndicate { get { return _mapScenesToIndicate; } }
	bool _notificationPlaying;
	public bool NotificationIsPlaying { get { return _notificationPlaying; }}
	[ShowNonSerializedField] float _autoCloseTimer;

	[NaughtyAttributes.Button("Show Indicator")]
	void DEBUGSHOWINDICATOR()
	{
		ShowIndicator(new List<string>());
	}

	public void ShowIndicator(List<string> _indicateThese)
	{
		_notificationParticles.Play();
		// The opposite trigger is reset so a pending Close cannot fire right after opening.
		_animator.ResetTrigger("Close");
		_animator.SetTrigger("Open");
		_mapScenesToIndicate = _indicateThese;
		_notificationPlaying = true;
		_autoCloseTimer = 0f;
		UI_PhoneManager.instance.ToggleSkipNextTutorial(true);

		_promptText.spriteAsset = _buttonPrompt.GetPlatformSpriteAsset();
		_promptText.text = string.Format(Localizer.instance.GetTranslatedKey("LBL_PRESS_TO", FontType.KOMTITA_BlackOutline, ref _promptText), _buttonPrompt.GetPromptKey(PromptType.Start));
		_promptText.enabled = true;
	}

	public void CloseIndicator()
	{
		_notificationParticles.Stop();
		_animator.SetTrigger("Close");
		_animator.ResetTrigger("Open");
		_mapScenesToIndicate = new List<string>();
		_notificationPlaying = false;
		UI_PhoneManager.instance.ToggleSkipNextTutorial(false);
		_promptText.enabled = false;
	}

	private void Update() 
	{
		if (_notificationPlaying)
		{
			_autoCloseTimer += Time.deltaTime;
			if (_autoCloseTimer >= _autoCloseTime)
			{
				CloseIndicator();
			}
		}
		// During the tutorial state the particles are paused every frame while the auto-close
		// timer keeps running.
		if (GameState.CurrentState == GameStates.Tutorial)
		{
			_notificationParticles.Pause();
		}
	}
	
	private void OnEnable() 
	{
		Instance = this;
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneManager_sceneLoaded;
	}

	private void OnDestroy() 
	{
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
	}

	void SceneManager_sceneLoaded(UnityEngine.SceneManagement.Scene arg0, UnityEngine.SceneManagement.LoadSceneMode arg1)
	{
		// Setting the timer to the limit makes a still-open indicator close on the next Update
		// after a scene load.
		_autoCloseTimer = _autoCloseTime;
	}
}
