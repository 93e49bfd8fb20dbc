/*
 * Plays a list of sprites on a UI Image as a frame animation, moving one sprite forward for each
 * _interval seconds of scaled time. Begin checks the settings and shows the first sprite, Update
 * steps through the list and either loops or stops at the end, and End shows _previewSprite and
 * calls the optional end event.
 */
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_SpriteSequence : MonoBehaviour
{
	public bool IsLooping;

	public bool IsPlaying { get; private set; }

	/// <summary>
	/// The validators at the bottom are named in these attributes for editor checks, and Begin also
	/// calls them.
	/// </summary>
	[NaughtyAttributes.ValidateInput("IsValidInterval", null)]
	[SerializeField]
	private float _interval = 0.1f;

	[ValidateInput("IsValidSpriteList", "require 1 or more sprites")]
	[SerializeField]
	private List<Sprite> _sprites = new List<Sprite>();

	[SerializeField]
	private Image _targetImage;
	[SerializeField]
	private Sprite _previewSprite;

	/// <summary>
	/// Replaced on every Begin call; Begin() without an argument clears it.
	/// </summary>
	private UnityEvent _onEndAction;

	private float _sequenceTime;
	private int _currentIndex;

	/// <summary>
	/// Begins the animation sequence.
	/// </summary>
	public void Begin()
	{
		Begin(null);
	}

	/// <summary>
	/// Begins the animation sequence.
	/// </summary>
	/// <param name="_endAction">Will call when the sequence ended.</param>
	public void Begin(UnityEvent _endAction)
	{
		// Restarting stops the running sequence first, and that also invokes the previous end
		// event.
		if (IsPlaying)
		{
			End();
		}

		// Invalid settings return early with IsPlaying false.
		if (!IsValidInterval(_interval))
		{
			return;
		}

		if (!IsValidSpriteList(_sprites))
		{
			return;
		}

		this._onEndAction = _endAction;
		this._sequenceTime = 0;
		this._currentIndex = 0;

		IsPlaying = true;
		SetSprite(_sprites[0]);
	}

	/// <summary>
	/// Ends the animation sequence.
	/// </summary>
	public void End(bool ignoreEndAction = false)
	{
		IsPlaying = false;
		SetSprite(_previewSprite);

		if (!ignoreEndAction && _onEndAction != null)
		{
			_onEndAction.Invoke();
		}
	}

	public void ResetSprite()
	{
		SetSprite(_previewSprite);
	}

	/// <summary>
	/// A null sprite hides the Image instead of being assigned, so a missing _previewSprite leaves
	/// the image blank after End.
	/// </summary>
	public void SetSprite(Sprite _sprite)
	{
		if (_targetImage)
		{
			if (_sprite)
			{
				_targetImage.enabled = true;
				_targetImage.sprite = _sprite;
			}
			else
			{
				_targetImage.enabled = false;
			}
		}
	}

	private void Update()
	{
		if (IsPlaying)
		{
			this._sequenceTime += Time.deltaTime;

			if (this._sequenceTime >= this._interval)
			{
				// Subtracting instead of zeroing carries the overshoot: with _interval 0.1 and
				// 0.13 s accumulated, 0.03 s counts toward the next sprite. At most one sprite
				// advances per Update, even after a long frame.
				this._sequenceTime -= this._interval;
				this._currentIndex += 1;

				// end of sprite list
				if (this._currentIndex >= _sprites.Count)
				{
					if (IsLooping) // revert back to the beginning
					{
						this._currentIndex = 0;
					}
					else // end the sprite sequence
					{
						this.End();
						return;
					}
				}

				SetSprite(_sprites[this._currentIndex]);
			}
		}
	}

	#region [Attribute Validators]

	private bool IsValidInterval(float value)
	{
		return value > 0;
	}

	private bool IsValidSpriteList(List<Sprite> value)
	{
		return value != null && value.Count > 0;
	}

	#endregion
}
