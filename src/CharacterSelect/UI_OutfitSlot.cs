/*
 * Runs the item slot's swap animation: DoDelayedItemSwitch stores the pending sprite and flags and
 * starts a shrink, Update scales the item rect by the shrink curve, applies the pending values at
 * the smallest point, then grows it back by the expand curve. Start fetches the child references
 * by index, and the toggle methods call Start themselves when used before it has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary> Script placed on each item slot within the menu screen display. </summary>
public class UI_OutfitSlot : MonoBehaviour
{
    [SerializeField]
    private float               _shrinkTime;
    [SerializeField]
    private AnimationCurve      _shrinkCurve;
    [SerializeField]
    private float               _expandTime;
    [SerializeField]
    private AnimationCurve      _expandCurve;


    private Vector2             _startSizeDelta;
    private float               _shrinkTimer     = 0.0f;
    private float               _expandTimer     = 0.0f;

    private GameObject          _equippedHighlight;
    private GameObject          _selectedHighlight;
    private Image               _item;
    private RectTransform       _itemRect;
    private GameObject          _unlockIcon;
    private float               _delayToggleUnlockTime;

    private Sprite              _nextItem;
    private bool                _nextShow;
    private bool                _nextUnlocked;
    private bool                _nextEquipped;

    private enum DisplayState { Shrinking, Expanding, Idle };
    private DisplayState        _state = DisplayState.Idle;


    public void DoDelayedItemSwitch(Sprite _itemSprite, bool _showItem, bool _unlocked, bool _equipped)
    {
        _state       = DisplayState.Shrinking;
        _nextItem    = _itemSprite;
        _nextShow    = _showItem;
        _nextUnlocked = _unlocked;
        _nextEquipped = _equipped;
        _shrinkTimer = 0f;
        _expandTimer = 0f;
    }

    /// <summary>
    /// Hides the item and equipped highlight on the swap but reapplies the sprite and unlock flag
    /// stored by the last call with arguments.
    /// </summary>
    public void DoDelayedItemSwitch()
    {
        _state = DisplayState.Shrinking;
        _nextShow = false;
        _nextEquipped = false;
        _shrinkTimer = 0f;
        _expandTimer = 0f;
    }

    public void ToggleEquipped(bool _enabled)
    {
        _equippedHighlight.SetActive(_enabled);
    }

    /// <summary>
    /// Selecting hides the unlock icon after _delayToggleUnlockTime seconds of scaled time, unlike
    /// the unscaled animation; deselecting does not show it again.
    /// </summary>
    public void ToggleSelect(bool _selected)
    {
        _selectedHighlight.SetActive(_selected);

        if(_selected)
        {
            StartCoroutine(CoDelayToggleUnlockSprite(false));
        }
    }

    public void ToggleItemDisplay(bool _enabled)
    {
        if (_item == null)
            Start();
        _item.gameObject.SetActive(_enabled);
    }

    public void SetItemSprite(Sprite _itemSprite)
    {
        if (_item == null)
            Start();
        
        _item.sprite = _itemSprite;
    }

    public void ToggleUnlockSprite(bool _enabled)
    {
        if (_unlockIcon == null)
            Start();
        _unlockIcon.SetActive(_enabled);
    }


    IEnumerator CoDelayToggleUnlockSprite(bool _enabled)
    {
        yield return new WaitForSeconds(_delayToggleUnlockTime);

        ToggleUnlockSprite(_enabled);
    }


    #region Unity Functions

    protected void Update()
    {
        Vector2 newSizeDelta = _itemRect.sizeDelta;

        switch (_state)
        {
            case DisplayState.Idle:
                break;
            case DisplayState.Shrinking:
                // Restarting a switch mid animation resets both timers, so the size jumps straight
                // to the shrink curve's start value.
                _shrinkTimer += Time.unscaledDeltaTime;

                if (_shrinkTimer >= _shrinkTime)
                {
                    _shrinkTimer = _shrinkTime;
                    _state = DisplayState.Expanding;
                    SetItemSprite(_nextItem);
                    ToggleItemDisplay(_nextShow);
                    ToggleEquipped(_nextEquipped);
                    ToggleUnlockSprite(_nextUnlocked);
                }

                // Size is the starting size times the curve at the elapsed fraction; with
                // _shrinkTime 0.2 and 0.1 seconds gone, the curve is read at 0.5.
                newSizeDelta = _startSizeDelta * _shrinkCurve.Evaluate(_shrinkTimer / _shrinkTime);
                _itemRect.sizeDelta = newSizeDelta;
                break;
            case DisplayState.Expanding:
                _expandTimer += Time.unscaledDeltaTime;

                if (_expandTimer >= _expandTime)
                {
                    _expandTimer = _expandTime;
                    _state = DisplayState.Idle;
                }

                newSizeDelta = _startSizeDelta * _expandCurve.Evaluate(_expandTimer / _expandTime);
                _itemRect.sizeDelta = newSizeDelta;
                break;
            default:
                break;
        }
    }

    protected void Start()
    {
        // Relies on a fixed child order: index 1 equipped highlight, 2 selected highlight, 3 item
        // image, 4 unlock icon; reordering the prefab's children breaks these lookups.
        _equippedHighlight  = transform.GetChild(1).gameObject;
        _selectedHighlight  = transform.GetChild(2).gameObject;
        _item               = transform.GetChild(3).GetComponent<Image>();
        _itemRect           = _item.rectTransform;
        _startSizeDelta     = _itemRect.sizeDelta;
        _unlockIcon         = transform.GetChild(4).gameObject;
    }
    #endregion
}
