/*
 * Plays a circular iris wipe on a UI rect: the rect is centred on a world point's screen position,
 * and its width and height are tweened between _startSize and zero over _zoomTime. The object
 * stays inactive until StartZoom (closing) or StartZoom_Reverse (opening) activates it and runs
 * DoZoom. During an opening, player controls and enemy AI are switched off every frame and
 * restored when it ends. After each scene load the iris hides itself and, when the loader's
 * _UseIrisIn is set, hides any Quest_GivePlayerReward until the next zoom finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using VALLARIA;
using DG.Tweening.Plugins.Core.PathCore;

public class UI_Iris : Singleton<UI_Iris>
{
	RectTransform _rectTransform;
	Canvas _canvas;
	/// <summary>
	/// Reward object hidden by OnSceneLoaded and shown again at the end of DoZoom; cleared after
	/// every zoom.
	/// </summary>
	Quest_GivePlayerReward questGivePlayerReward;

	[SerializeField] float _startSize = 5000f;
	[SerializeField] float _zoomTime = 2f;

	/// <summary>
	/// Hides the object right after caching its components, so it only appears through the
	/// StartZoom methods.
	/// </summary>
	new private void Awake() 
	{
		instance._rectTransform = GetComponent<RectTransform>();
		_canvas = GetComponentInParent<Canvas>();
		gameObject.SetActive(false);
	}

	private void Start()
	{
		// Removes any earlier subscription first so the handler is not registered twice.
		if (Singleton<SceneLoader>.instance.OnLoadingSceneFinished != null)
		{
			Singleton<SceneLoader>.instance.OnLoadingSceneFinished -= OnSceneLoaded;
		}
		
		Singleton<SceneLoader>.instance.OnLoadingSceneFinished += OnSceneLoaded;
	}

	private void OnDestroy()
	{
		if (Singleton<SceneLoader>.HasInstance() && Singleton<SceneLoader>.instance.OnLoadingSceneFinished != null)
		{
			Singleton<SceneLoader>.instance.OnLoadingSceneFinished -= OnSceneLoaded;
		}
	}

	void OnSceneLoaded()
	{
		gameObject.SetActive(false);

		if(Singleton<SceneLoader>.instance._UseIrisIn)
		{
			questGivePlayerReward = GameObject.FindObjectOfType<Quest_GivePlayerReward>();
			if (questGivePlayerReward != null)
				questGivePlayerReward.gameObject.SetActive(false);
		}
	}

	private void Update() 
	{
		
	}

	public void StartZoom(Vector2 targetWorldPosition, System.Action onComplete = null)
	{
		// Ignored while a zoom is running, since the object is active then.
		if (gameObject.activeSelf == false)
		{
			gameObject.SetActive(true);
			StartCoroutine(DoZoom(targetWorldPosition, onComplete));
		}
	}

	public void StartZoom_Reverse(Vector2 targetWorldPosition, System.Action onComplete = null)
	{
		if (gameObject.activeSelf == false)
		{
			gameObject.SetActive(true);
			StartCoroutine(DoZoom(targetWorldPosition, onComplete, true));
		}
	}

	void SetSize(float size)
	{
		Vector2 sizeDelta = _rectTransform.sizeDelta;
		sizeDelta.x = size;
		sizeDelta.y = size;
		_rectTransform.sizeDelta = sizeDelta;
	}

	IEnumerator DoZoom(Vector2 targetWorldPosition, System.Action onComplete, bool bReverse = false)
	{
		float size = _startSize;
		// Uses Camera.main, so the wipe centres on where that camera shows the target.
		Vector3 screenPoint = Camera.main.WorldToScreenPoint(targetWorldPosition);
		screenPoint.z = 0;
		Vector2 localRectPoint = Vector2.zero;

		//The iris seems to zoom in and out of wrong corners otherwise:
		//the conversion accounts for the anchor point as 0,0 but ignores set as 0,0
		_rectTransform.anchoredPosition = Vector2.zero;

		RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, screenPoint, Camera.main, out localRectPoint);
		var anchor = _rectTransform.anchoredPosition;
		anchor.x = (localRectPoint.x);
		anchor.y = (localRectPoint.y);


		_rectTransform.anchoredPosition = anchor;
		if (!bReverse)
		{
			SetSize(size);
			// The tween writes into the local size, and the loop copies it to the rect each frame
			// until it reaches 0.
			Tweener tweener = DOTween.To(() => size, x => size = x, 0f, _zoomTime).SetEase(Ease.Linear);
			while (size > 0f)
			{
				SetSize(size);
				yield return null;
			}
			SetSize(0f);
		}
		else
		{
			float sizeStart_Max = size;
			size = 0f;
			// Opening goes from 0 up to _startSize, and controls and AI are disabled again on
			// every frame of the loop.
			Tweener tweener = DOTween.To(() => size, x => size = x, sizeStart_Max, _zoomTime).SetEase(Ease.Linear);
			SetSize(size);
			while (size < sizeStart_Max)
			{
				SetSize(size);
				yield return null;
				CombatEnitityMainManager.GetInstance(true).EnableControlsOnAllPlayers(false);
				CombatEnitityMainManager.GetInstance(true).TurnEnableAllAIOnEnemies(false, true);
				
			}
			SetSize(sizeStart_Max);
		}

		if (Singleton<SceneLoader>.instance._UseIrisIn &&
			questGivePlayerReward != null)
			questGivePlayerReward.gameObject.SetActive(true);

		questGivePlayerReward = null;

		if (bReverse)
		{
			gameObject.SetActive(false);
			CombatEnitityMainManager.GetInstance(true).EnableControlsOnAllPlayers(true);
			CombatEnitityMainManager.GetInstance(true).TurnEnableAllAIOnEnemies(true, true);
		}
		// WaitForSeconds uses scaled time, so onComplete is delayed one second and does not fire
		// while timeScale is 0.
		yield return new WaitForSeconds(1f);
		if (onComplete != null)
		{
			onComplete();
		}
	}
}
