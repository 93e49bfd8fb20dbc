/*
 * Keeps an edge-of-screen marker for each of two players, surviving scene loads. Every LateUpdate
 * it projects each player, or the symbol of a door they entered, to pixel coordinates and records
 * per-player door and off-screen flags. The timer and icon steps for that player read those flags,
 * so the projection must run first. A marker is shown when its player is off screen, or is in a
 * door while another player lives, unless both players are in the active door.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using VALLARIA;
using UnityEngine.UI;

public class UI_PlayerOffscreenIndicator : MonoBehaviour
{
    /// <summary>
    /// Minimum pixel distance kept between a marker and each screen edge.
    /// </summary>
    public float xBuffer = 100.0f;
    public float yBuffer = 100.0f;

    public UI_PlayerOffscreenIcon player1Icon;
    public UI_PlayerOffscreenIcon player2Icon;

    /// <summary>
    /// Pixels added to a marker's height before clamping.
    /// </summary>
    public float iconVerticalOffset = 175.0f;
    /// <summary>
    /// World units added above the player's sprite position before projecting.
    /// </summary>
    public float playerVerticalOffset = 1.0f;

    public Sprite misakoIcon;
    public Sprite kyokoIcon;
    public Sprite kunioIcon;
    public Sprite rikiIcon;

    protected RectTransform rectTransform;

    protected bool player1Door = false;
    protected bool player2Door = false;
    protected bool player1Offscreen = false;
    protected bool player2Offscreen = false;

    public float player1Timer = 0.0f;
    public float player2Timer = 0.0f;
    public bool showTimerOnBothPlayers = false;

    private Vector3 GetPlayerScreenPosition(Player player)
    {
        Vector3 screenPosition = new Vector3(0.0f, 0.0f, 0.0f);

        if (player)
        {
            // A player counts as inside only when a door is active, has recorded this PlayerID,
            // and has an interact symbol to point at.
            bool enteredDoor = Door.activeDoor && Door.activeDoor.playerEnteredDoor[player.PlayerID] && Door.activeDoor.interactSymbol;

            screenPosition = enteredDoor ? (Vector3)Door.activeDoor.interactSymbol.RendererPosition : ((player.CharacterSprite ? (Vector3)player.CharacterSprite.RendererPosition : player.transform.position) + Vector3.up * playerVerticalOffset);

            if (GameplayCamera.HasInstance())
            {
                // Viewport coordinates run 0 to 1, so scaling by the screen size gives pixels,
                // e.g. 0.5 on a 1920-wide screen is 960.
                screenPosition = GameplayCamera.instance.Camera.WorldToViewportPoint(screenPosition);

                screenPosition.x *= Screen.width;
                screenPosition.y *= Screen.height;
            }

            bool offScreen = screenPosition.x < 0.0f || screenPosition.x > Screen.width || screenPosition.y < 0.0f || screenPosition.y > Screen.height;

            // PlayerID 0 fills the player-one flags and any other id fills the player-two flags.
            if (player.PlayerID == 0)
            {
                player1Door = enteredDoor;
                player1Offscreen = offScreen;
            }
            else
            {
                player2Door = enteredDoor;
                player2Offscreen = offScreen;
            }
        }

        return screenPosition;
    }

    private void UpdateTimer(Player player, float deltaTime)
    {
        if (player == PlayerManager.Instance.PlayerOne)
        {
            // The shared Door.timer is shown only while positive, and only for a player in the
            // door unless both players are set to show it.
            bool enable = showTimerOnBothPlayers || player1Door;

            player1Icon.UpdateTimer(Door.timer, enable && (Door.timer > 0));
        }
        else if (player == PlayerManager.Instance.PlayerTwo)
        {
            bool enable = showTimerOnBothPlayers || player2Door;

            player2Icon.UpdateTimer(Door.timer, enable && (Door.timer > 0));
        }
    }

    private void AdjustOffscreenIcon(UI_PlayerOffscreenIcon icon, Player player, Vector3 position)
    {
        if (icon == null)
        {
            return;
        }

        if (player == null)
        {
            icon.gameObject.SetActive(false);

            return;
        }

        switch (player.PlayerCharacter)
        {
            case PlayerCharacters.Misako:
                icon.SetIconSprite(misakoIcon);
                break;

            case PlayerCharacters.Kyoko:
                icon.SetIconSprite(kyokoIcon);
                break;

            case PlayerCharacters.Kunio:
                icon.SetIconSprite(kunioIcon);
                break;

            case PlayerCharacters.Riki:
                icon.SetIconSprite(rikiIcon);
                break;

            default:
                icon.SetIconSprite(null);
                break;
        }

        // Hidden if both players are in the active door; otherwise shown when this player is off
        // screen, or is in the door while more than one player is alive.
        if ((!Door.activeDoor || !Door.activeDoor.playerEnteredDoor[0] || !Door.activeDoor.playerEnteredDoor[1]) &&
            ((player.PlayerID == 0 && (player1Offscreen || (player1Door && PlayerManager.Instance.GetNumberOfAlivePlayers() > 1))) ||
            (player.PlayerID == 1 && (player2Offscreen || (player2Door && PlayerManager.Instance.GetNumberOfAlivePlayers() > 1)))))
        {
            icon.gameObject.SetActive(true);

            if (icon.rectTransform)
            {
                Vector2 previousPosition = icon.rectTransform.anchoredPosition;
                Vector2 clampedPosition = previousPosition;
                // Pixels are shifted to a centre origin and clamped; on 1920x1080 with buffers of
                // 100, x = 2500 gives 1540, clamped to 860.
                clampedPosition.x = Mathf.Clamp(position.x - Screen.width * 0.5f, -Screen.width * 0.5f + xBuffer, Screen.width * 0.5f - xBuffer);
                // Likewise y = 500 gives 500 - 540 + 175 = 135, inside the ±440 range.
                clampedPosition.y = Mathf.Clamp((position.y - Screen.height * 0.5f) + iconVerticalOffset, -Screen.height * 0.5f + yBuffer, Screen.height * 0.5f - yBuffer);

                icon.rectTransform.anchoredPosition = clampedPosition;

                Vector3 toScreenPosition = position;
                toScreenPosition.x -= Screen.width * 0.5f;
                toScreenPosition.y -= Screen.height * 0.5f;
                toScreenPosition.z = 0.0f;

                // Rotation is measured from the anchored position before this frame's move toward
                // the player's unclamped centred position.
                icon.UpdateRotation(previousPosition, toScreenPosition);
            }
        }
        else
        {
            icon.gameObject.SetActive(false);

            // Hiding a marker resets that player's stored timer.
            if (player == PlayerManager.Instance.PlayerOne)
            {
                player1Timer = 0.0f;
            }

            if (player == PlayerManager.Instance.PlayerTwo)
            {
                player2Timer = 0.0f;
            }
        }
    }

    void OnEnable()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    void Awake()
    {
        // Kept across scene loads, so it keeps tracking players after a level change.
        GameObject.DontDestroyOnLoad(this.gameObject);
    }

    void LateUpdate()
    {
        // Runs after every Update, so positions reflect this frame's movement; an absent player
        // hides its marker.
        if (PlayerManager.Instance.PlayerOne != null)
        {
            Vector3 playerOneScreenPosition = GetPlayerScreenPosition(PlayerManager.Instance.PlayerOne);

            UpdateTimer(PlayerManager.Instance.PlayerOne, Time.deltaTime);
            AdjustOffscreenIcon(player1Icon, PlayerManager.Instance.PlayerOne, playerOneScreenPosition);
        }
        else
        {
            player1Icon.gameObject.SetActive(false);
        }

        if (PlayerManager.Instance.PlayerTwo != null)
        {
            Vector3 playerTwoScreenPosition = GetPlayerScreenPosition(PlayerManager.Instance.PlayerTwo);

            UpdateTimer(PlayerManager.Instance.PlayerTwo, Time.deltaTime);
            AdjustOffscreenIcon(player2Icon, PlayerManager.Instance.PlayerTwo, playerTwoScreenPosition);
        }
        else
        {
            player2Icon.gameObject.SetActive(false);
        }
    }
}
