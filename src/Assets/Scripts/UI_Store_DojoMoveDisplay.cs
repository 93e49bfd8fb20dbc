/*
 * Plays a looping sprite animation for the dojo move chosen with DisplayMove, alongside a
 * background that flips between two frames, both timed with unscaled time. Entries pair a move
 * name with its frames, and an editor button rebuilds the name list from the item data. Animation
 * pauses while a loaded scene's name contains Cinematics or Credits.
 */
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_Store_DojoMoveDisplay : MonoBehaviour
{
  [SerializeField]
  private Image _moveDisplay;
  [SerializeField]
  private List<UI_Store_DojoMoveDisplay.MoveAnimationDisplay> _moveAnimations;
  [SerializeField]
  private Data_Item[] _allMoves;
  [SerializeField]
  private float _timeBetweenFrames;
  [SerializeField]
  private Image _backgroundImage;
  [SerializeField]
  private Sprite[] _backgroundFrames;
  [SerializeField]
  private float _backgroundTimeBetweenFrames;
  private UI_Store_DojoMoveDisplay.MoveAnimationDisplay _currentDisplay;
  private int _currentFrame;
  private int _currentBackgroundFrame;
  private float _timeBetweenFramesTimer;
  private float _timeBetweenBackgroundFramesTimer;

  [Button("Load Move Names")]
  private void LoadMoveNames()
  {
    // Replaces the whole list, so any frames already assigned are lost; only moves with
    // AvailableInStoreLevel below 99 get an entry, named by ItemNameEnglish, with MoveAnimation
    // left unset.
    this._moveAnimations = new List<UI_Store_DojoMoveDisplay.MoveAnimationDisplay>();
    for (int index = 0; index < this._allMoves.Length; ++index)
    {
      if ((this._allMoves[index] as Data_MovesItem).AvailableInStoreLevel < 99)
      {
        this._moveAnimations.Add(new UI_Store_DojoMoveDisplay.MoveAnimationDisplay());
        this._moveAnimations[this._moveAnimations.Count - 1].MoveName = this._allMoves[index].ItemNameEnglish;
      }
    }
  }

  [Button("Debug Display Acro Circus")]
  private void DebugDisplay() => this.DisplayMove("Acro Circus");

  public void DisplayMove(string _moveName)
  {
    print("Trying to display " + _moveName);
    this._currentFrame = 0;
    // Names are matched exactly and the last match wins; with no match the previous display stays
    // but restarts from frame 0.
    for (int index = 0; index < this._moveAnimations.Count; ++index)
    {
      if (this._moveAnimations[index].MoveName.Equals(_moveName))
        this._currentDisplay = this._moveAnimations[index];
    }
  }

  private void HandleMoveDisplay()
  {
    // The sprite is set before the timer check, so each frame shows for at least
    // _timeBetweenFrames seconds before advancing, and the index wraps to 0 after the last frame.
    this._moveDisplay.sprite = this._currentDisplay.MoveAnimation[this._currentFrame];
    this._timeBetweenFramesTimer += Time.unscaledDeltaTime;
    if ((double) this._timeBetweenFramesTimer < (double) this._timeBetweenFrames)
      return;
    ++this._currentFrame;
    this._timeBetweenFramesTimer = 0.0f;
    if (this._currentFrame < this._currentDisplay.MoveAnimation.Length)
      return;
    this._currentFrame = 0;
  }

  private void HandleBackgroundDisplay()
  {
    this._backgroundImage.sprite = this._backgroundFrames[this._currentBackgroundFrame];
    this._timeBetweenBackgroundFramesTimer += Time.unscaledDeltaTime;
    if ((double) this._timeBetweenBackgroundFramesTimer < (double) this._backgroundTimeBetweenFrames)
      return;
    // Only the first two background frames are ever used, alternating between index 0 and 1.
    this._currentBackgroundFrame = this._currentBackgroundFrame == 0 ? 1 : 0;
    this._timeBetweenBackgroundFramesTimer = 0.0f;
  }

  private void Update()
  {
    // Nothing animates until DisplayMove finds an entry with at least one frame, which also keeps
    // the frame index in range.
    if (this._currentDisplay == null || this._currentDisplay.MoveAnimation == null || this._currentDisplay.MoveAnimation.Length <= 0 || Singleton<SceneLoader>.instance.TotalScenesLoaded.Exists((Predicate<SceneLoader.RCGScene>) (o => o.SceneName.Contains("Cinematics") || o.SceneName.Contains("Credits"))))
      return;
    this.HandleMoveDisplay();
    this.HandleBackgroundDisplay();
  }

  [Serializable]
  private class MoveAnimationDisplay
  {
    public string MoveName;
    public Sprite[] MoveAnimation;
  }
}
