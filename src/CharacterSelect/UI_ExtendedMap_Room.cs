/*
 * Drives one room cell of a scrolling map display. Each of the three background setters picks the
 * sprite for an unexplored, explored or occupied room and shows or hides the player and landmark
 * icons to match. The occupied state reads the PlayerManager singleton to decide which player
 * icons appear, then SetPlayerIcons gives each icon its character sprite. The exclamation and
 * question icons are driven only through their own toggles.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary> Script placed on each room for the extended map display, for scrolling map displays. </summary>
public class UI_ExtendedMap_Room : MonoBehaviour
{
    [SerializeField]
    private Sprite      _backgroundUnexplored;
    [SerializeField]
    private Sprite      _backgroundExplored;
    [SerializeField]
    private Sprite      _backgroundOccupied;
    [SerializeField]
    private Sprite[]    _playerIcons;

    [SerializeField]
    private Image       _backgroundImage;
    [SerializeField]
    private GameObject  _exclamationIcon;
    [SerializeField]
    private GameObject  _questionIcon;
    [SerializeField]
    private GameObject  _playerOneIcon;
    [SerializeField]
    private GameObject  _playerTwoIcon;
    [SerializeField]
    private GameObject  _busStopIcon;
    [SerializeField]
    private GameObject  _shopIcon;
    [SerializeField]
    private GameObject  _dojoIcon;


    /// <summary>
    /// Clears both player icons and hides the optional landmark icons; the null checks let a room
    /// prefab leave the bus stop, shop or dojo reference unassigned, while the background image and
    /// both player icons must always be set.
    /// </summary>
    public void SetBackgroundUnexplored()
    {
        _backgroundImage.sprite = _backgroundUnexplored;
        TogglePlayerOne(false);
        TogglePlayerTwo(false);
        if (_busStopIcon != null) _busStopIcon.SetActive(false);
        if (_shopIcon != null) _shopIcon.SetActive(false);
        if (_dojoIcon != null) _dojoIcon.SetActive(false);
    }

    /// <summary>
    /// Same as the unexplored state except that any assigned landmark icons are shown; player icons
    /// stay hidden.
    /// </summary>
    public void SetBackgroundExplored()
    {
        _backgroundImage.sprite = _backgroundExplored;
        TogglePlayerOne(false);
        TogglePlayerTwo(false);
        if (_busStopIcon != null) _busStopIcon.SetActive(true);
        if (_shopIcon != null) _shopIcon.SetActive(true);
        if (_dojoIcon != null) _dojoIcon.SetActive(true);
    }

    /// <summary>
    /// A player icon shows only when that player slot exists and has stamina above zero, so a
    /// player at 0 stamina is hidden; SetPlayerIcons runs afterwards and can override these
    /// toggles.
    /// </summary>
    public void SetBackgroundOccupied()
    {
        _backgroundImage.sprite = _backgroundOccupied;
        TogglePlayerOne(PlayerManager.Instance.Players[(int)PLAYER_ID.PLAYER_ONE] != null && PlayerManager.Instance.Players[(int)PLAYER_ID.PLAYER_ONE].Stamina > 0.0f);
        TogglePlayerTwo(PlayerManager.Instance.Players[(int)PLAYER_ID.PLAYER_TWO] != null && PlayerManager.Instance.Players[(int)PLAYER_ID.PLAYER_TWO].Stamina > 0.0f);

        SetPlayerIcons();
    }

    #region Toggle Functions

    public void ToggleExclamationMark(bool _enabled)
    {
        _exclamationIcon.SetActive(_enabled);
    }

    public void ToggleQuestionMark(bool _enabled)
    {
        _questionIcon.SetActive(_enabled);
    }

    public void TogglePlayerOne(bool _enabled)
    {
        _playerOneIcon.SetActive(_enabled);
    }

    public void TogglePlayerTwo(bool _enabled)
    {
        _playerTwoIcon.SetActive(_enabled);
    }

    #endregion

    #region Protected Functions

    /// <summary>
    /// Each player's character value is cast to an int and used as an index into _playerIcons, so
    /// the array needs an entry at every index that cast can produce; a larger value throws.
    /// </summary>
    protected void SetPlayerIcons()
    {
        if (PlayerManager.Instance.PlayerOne != null)
        {
            int playerSpriteIndex = (int)PlayerManager.Instance.PlayerOne.ClassNameToPlayerCharacter;
            _playerOneIcon.GetComponent<Image>().sprite = _playerIcons[playerSpriteIndex];
        }

        if (PlayerManager.Instance.PlayerTwo != null)
        {
            int playerSpriteIndex = (int)PlayerManager.Instance.PlayerTwo.ClassNameToPlayerCharacter;
            _playerTwoIcon.GetComponent<Image>().sprite = _playerIcons[playerSpriteIndex];
        }

        // Swap P1 and P2
        if (PlayerManager.Instance.PlayerOne == null && PlayerManager.Instance.PlayerTwo != null)
        {
            // With only player two present, the first icon is forced on and given player two's
            // sprite while the second is hidden, regardless of the stamina check made earlier.
            TogglePlayerOne(true);
            TogglePlayerTwo(false);
            int playerSpriteIndex = (int)PlayerManager.Instance.PlayerTwo.ClassNameToPlayerCharacter;
            _playerOneIcon.GetComponent<Image>().sprite = _playerIcons[playerSpriteIndex];
        }
    }

    #endregion
}
