/*
 * Opens or closes the phone's extended map. On every call it also picks the map sprite from which
 * quest events have fired.
 */
using DG.Tweening;
using VALLARIA;
using UnityEngine;
using UnityEngine.UI;

public class UI_TEMP_MapOpener : MonoBehaviour
{
    [SerializeField]
    private UI_PhoneManager _phoneManager;

    [SerializeField]
    private bool _phoneSideIsLeft;

    [SerializeField]
    private Sprite _mapSpriteBeforeQuest;

    [SerializeField]
    private Sprite _mapSpriteInQuest;

    [SerializeField]
    private Sprite _mapSpriteCompleteQuest;

    [SerializeField]
    private Image _mapObject;

    [SerializeField]
    private RCG_Event _questAcceptedEvent;

    [SerializeField]
    private RCG_Event _questCompleteEvent;

    private bool _open;

    public bool MapOpen => _open;

    public void ToggleMap(bool _enabled)
    {
        _open = _enabled;

        Sprite _mapSprite = _mapSpriteBeforeQuest;

        // The accepted event is checked first, so if both events have fired the in-quest sprite is
        // shown; if neither has fired, the before-quest sprite stays.
        if (EventManager.instance.GetEventCalled(_questAcceptedEvent))
        {
            _mapSprite = _mapSpriteInQuest;
        }
        else if (EventManager.instance.GetEventCalled(_questCompleteEvent))
        {
            _mapSprite = _mapSpriteCompleteQuest;
        }

        _mapObject.sprite = _mapSprite;

        if (_open)
        {
            // _phoneSideIsLeft is passed through only when opening; closing takes no side.
            _phoneManager.OpenExtendedMap(_phoneSideIsLeft);
        }
        else
        {
            _phoneManager.CloseExtendedMap();
        }
    }
}
