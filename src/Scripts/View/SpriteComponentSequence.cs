/*
 * Plays a list of sprites as a frame animation on a SpriteComponent and, optionally, a
 * SpriteRenderer. Begin resets the time and shows the first sprite. Update advances one frame
 * whenever accumulated time reaches the interval. End stops playback, restores the preview sprite
 * unless the last frame is held, and invokes the callback passed to Begin.
 */
using UnityEngine;
using RalleLio;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine.Events;

public class SpriteComponentSequence : MonoBehaviour {
    public bool IsPlaying { get; private set; }
    public bool IsLooping;
    [SerializeField] private bool _holdLastFrame;
    [ValidateInput("IsValidInterval")]
    [SerializeField] private float _interval = 0.1f;
    [ValidateInput("IsValidSpriteList", "require 1 or more sprites")]
    [SerializeField] private List<Sprite> _sprites = new List<Sprite>();
    [SerializeField] private bool _playOnStart = true;
    [SerializeField] private bool _randomInterval;
    [SerializeField] private SpriteComponent _targetSpriteComponent;
    [SerializeField] private bool _useSpriteRenderer;
    [SerializeField] private SpriteRenderer _targetSpriteRenderer;
    /// <summary>
    /// Shown when playback ends or when ResetSprite is called; Awake fills it from the
    /// SpriteComponent's current sprite when unset.
    /// </summary>
    [SerializeField] private Sprite _previewSprite;

    private UnityEvent _onEndAction;
    private float _sequenceTime;
    private int _currentIndex;

    void Awake() {
        if (_targetSpriteComponent == null)
            _targetSpriteComponent = GetComponent<SpriteComponent>();

        if (_useSpriteRenderer && _targetSpriteRenderer == null)
            _targetSpriteRenderer = GetComponent<SpriteRenderer>();

        // Only logs here; the component stays active, but SetSprite changes nothing because the
        // renderer is used only when _useSpriteRenderer is set.
        if (_targetSpriteComponent == null && !_useSpriteRenderer) {
            Debug.LogError("Missing SpriteComponent on " + gameObject.name);
            return;
        }

        if (_previewSprite == null && _targetSpriteComponent != null)
            _previewSprite = _targetSpriteComponent.sprite;
    }

    void Start() {
        if (_playOnStart) Begin();
    }

    public void Begin() {
        Begin(null);
    }

    public void Begin(UnityEvent _endAction = null) {
        // Restarting during playback calls End first, so the previous end callback still fires
        // before the new run begins.
        if (IsPlaying) {
            End();
        }

        if (!IsValidInterval(_interval)) return;
        if (!IsValidSpriteList(_sprites)) return;

        _onEndAction = _endAction;
        _sequenceTime = 0f;
        _currentIndex = 0;
        IsPlaying = true;

        SetSprite(_sprites[0]);
    }

    public void End(bool ignoreEndAction = false) {
        IsPlaying = false;
        if (!_holdLastFrame)
            SetSprite(_previewSprite);

        if (!ignoreEndAction && _onEndAction != null) {
            _onEndAction.Invoke();
        }
    }

    public void ResetSprite() {
        SetSprite(_previewSprite);
    }

    public void SetSprite(Sprite _sprite) {
        if (_targetSpriteComponent || _targetSpriteRenderer) {
            // A null sprite disables the targets instead of assigning it, which hides them.
            if (_sprite) {
                if (_targetSpriteComponent) {
                    _targetSpriteComponent.enabled = true;
                    _targetSpriteComponent.sprite = _sprite;
                }

                if (_useSpriteRenderer && _targetSpriteRenderer) {
                    _targetSpriteRenderer.enabled = true;
                    _targetSpriteRenderer.sprite = _sprite;
                }
            } else {
                if (_targetSpriteComponent) _targetSpriteComponent.enabled = false;
                if (_useSpriteRenderer && _targetSpriteRenderer) _targetSpriteRenderer.enabled = false;
            }
        }
    }

    void Update() {
        if (IsPlaying) {
            _sequenceTime += Time.deltaTime;
            if (_sequenceTime >= _interval) {
                // Subtracting carries any overshoot into the next frame, so an interval of 0.1 and
                // a time of 0.13 leave 0.03. The random option replaces this with a value between
                // 0 and the interval. At most one frame advances per Update.
                _sequenceTime -= _interval;
                if (_randomInterval) {
                    _sequenceTime = Random.Range(0f, _interval);
                }
                _currentIndex++;
                // Past the last sprite, a looping sequence wraps to index 0; otherwise End runs,
                // and the final frame stays visible only if _holdLastFrame is set.
                if (_currentIndex >= _sprites.Count) {
                    if (IsLooping) {
                        _currentIndex = 0;
                    } else {
                        End();
                        return;
                    }
                }

                SetSprite(_sprites[_currentIndex]);
            }
        }
    }

    //VALIDATION

    private bool IsValidInterval(float value) {
        return (value > 0);
    }

    private bool IsValidSpriteList(List<Sprite> value) {
        if (value != null && value.Count > 0) {
            return true;
        }
        return false;
    }
}
