/*
 * Shows one inventory cell, used both in the menu inventory and the hide and seek scoreboard: an
 * item sprite and tint inside a background whose alpha marks it locked or unlocked. The _unlocked
 * flag and _backgroundImage come from UI_BaseDisplayItem, and OnEnable reapplies the locked look
 * for any cell not unlocked.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary> Script for single inventory item display for both menu inventory and hide and seek scoreboard. </summary>
public class UI_InventoryItemDisplay : UI_BaseDisplayItem
{
    [SerializeField]
    private GameObject  _selectedSprite;
    [SerializeField]
    private Image       _contentImage;


    public void SetItemDisplay(Sprite _item, Color _color)
    {
        _contentImage.sprite = _item;
        _contentImage.color = _color;
        _contentImage.enabled = true;
    }

    public void ClearItemDisplay()
    {
        _contentImage.enabled = false;
    }

    /// <summary>
    /// A zero duration makes CrossFadeAlpha apply at once, ignoring time scale; this restores full
    /// alpha but does not re-enable the content image, which SetItemDisplay does.
    /// </summary>
    public void UnlockItem(bool _startUnlock = false)
    {
        _unlocked = true;
        _backgroundImage.CrossFadeAlpha(1f, 0f, true);
    }

    /// <summary>
    /// Half background alpha plus a hidden content image is the locked look.
    /// </summary>
    public void LockItem()
    {
        _unlocked = false;
        _contentImage.enabled = false;
        _backgroundImage.CrossFadeAlpha(0.5f, 0f, true);
    }

    public override void OnHover()
    {
        _selectedSprite.SetActive(true);
    }

    public override void OnUnhover()
    {
        _selectedSprite.SetActive(false);
    }


    protected void OnEnable()
    {
        if (!_unlocked)
            LockItem();
    }
}
