/*
 * Drives one off-screen marker for a player: a character icon, an arrow rendered by the
 * drop-shadow and outline images, and an optional countdown built from digit sprites.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using VALLARIA;
using UnityEngine.UI;

public class UI_PlayerOffscreenIcon : MonoBehaviour
{
    RectTransform m_RectTransform;
    /// <summary>
    /// Filled in OnEnable and read by the indicator to place and rotate this marker.
    /// </summary>
    public RectTransform rectTransform { get { return m_RectTransform; } protected set { m_RectTransform = value; } }

    public Image DropShadow;
    public Image Outline;
    public Image Icon;
    public Image TimerFrame;
    public Image TimerDigits;
    public Sprite[] TimerSprites;
    public float DefaultRotation = 180.0f;

    public void SetIconSprite(Sprite sprite)
    {
        Icon.sprite = sprite;
    }

    public void UpdateRotation(Vector3 virtualPos, Vector3 playerScreenPosition)
    {
        // Angle from screen-up to the direction toward the player, signed about the view axis; a
        // player straight to the right gives -90.
        float angle = Vector3.SignedAngle(Vector3.up, playerScreenPosition - virtualPos, Vector3.forward);

        // The -90 example yields a z rotation of -270 with the default offset of 180.
        Quaternion desiredRotation = Quaternion.Euler(0, 0, angle - DefaultRotation);

        if (DropShadow)
        {
            DropShadow.rectTransform.rotation = desiredRotation;
        }

        if (Outline)
        {
            Outline.rectTransform.rotation = desiredRotation;
        }
    }

    public void UpdateTimer(float timer, bool enabled)
    {
        if (enabled)
        {
            TimerFrame.gameObject.SetActive(true);
            TimerDigits.gameObject.SetActive(true);

            if (TimerSprites.Length > 0)
            {
                // Floors and clamps into the sprite array, e.g. 2.7 with ten sprites shows index
                // 2, 12 shows index 9, and negatives show index 0.
                int clamped = Mathf.Clamp(Mathf.FloorToInt(timer), 0, TimerSprites.Length - 1);
                TimerDigits.sprite = TimerSprites[clamped];
            }
        }
        else
        {
            TimerFrame.gameObject.SetActive(false);
            TimerDigits.gameObject.SetActive(false);
        }
    }

    public void OnEnable()
    {
        rectTransform = GetComponent<RectTransform>();
    }
}
