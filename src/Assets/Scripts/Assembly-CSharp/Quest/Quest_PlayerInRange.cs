/*
 * Shows _interactSprite while a collider belonging to a Player, found on it or a parent, overlaps
 * this trigger, and hides it when such a collider leaves.
 */
using UnityEngine;
using VALLARIA;

public class Quest_PlayerInRange : MonoBehaviour
{
    [SerializeField] RalleLio.SpriteComponent _interactSprite;

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponentInParent<Player>() != null)
        {
            _interactSprite.gameObject.SetActive(true);
        }
    }

    private void OnTriggerStay(Collider other)
    {

        // Runs for each overlapping collider every physics step and sets visibility from that
        // collider alone.
        if (other.GetComponentInParent<Player>() == null)
        {
            _interactSprite.gameObject.SetActive(false);
        }
        else
        {
            _interactSprite.gameObject.SetActive(true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.GetComponentInParent<Player>() != null)
        {
            _interactSprite.gameObject.SetActive(false);
        }
    }
}
