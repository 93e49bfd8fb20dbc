/*
 * Drives one visual choice of a mode option through two sprite sequences: an intro that plays when
 * the choice is shown, then an idle sequence that runs only while hovered. Show activates the
 * object and hands UpdateIdle to the intro as its end callback, so idle starts once the intro
 * finishes. Unhovering or disabling ends both sequences and resets their sprites.
 */
using UnityEngine;
using UnityEngine.Events;

public class UI_ModeSelectChoice : MonoBehaviour
{
    [SerializeField]
    private UI_SpriteSequence _idleSequence;
    [SerializeField]
    private UI_SpriteSequence _introSequence;

    private bool _isHovered = false;

    public void SetHovered(bool _hovered)
    {
        _isHovered = _hovered;
        if (gameObject.activeSelf)
            UpdateIdle();
    }
    public void EndAllSequences()
    {
        if (_introSequence)
        {
            if (_introSequence.IsPlaying)
                _introSequence.End(true);
            _introSequence.ResetSprite();
        }
        if (_idleSequence)
        {
            if (_idleSequence.IsPlaying)
                _idleSequence.End(true);
            _idleSequence.ResetSprite();
        }
    }
    public void Show(bool _show, bool ignoreIntro = false)
    {
        if (!_show)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);
        
        if (!ignoreIntro && _introSequence)
        {
            UnityEvent _endEvent = new UnityEvent();
            _endEvent.AddListener(UpdateIdle);
            // Clears the idle sprite so only the intro is visible while it plays.
            if (_idleSequence)
                _idleSequence.SetSprite(null);
            _introSequence.Begin(_endEvent);
        }
        else
            UpdateIdle();
    }
    private void UpdateIdle()
    {
        if (_isHovered)
        {
            if (_idleSequence)
                _idleSequence.Begin();
        }
        else
            EndAllSequences();
    }

    private void OnDisable()
    {
        EndAllSequences();
    }
}
