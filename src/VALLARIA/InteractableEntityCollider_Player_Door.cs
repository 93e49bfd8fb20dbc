using UnityEngine;

namespace VALLARIA
{
/// <summary>
/// Splits trigger events so only doors, or only non-doors, reach the parent
/// InteractableEntityCollider, chosen by _ToDoor.
/// </summary>
public class InteractableEntityCollider_PlayerToDoor : MonoBehaviour
{
    InteractableEntityCollider _InteractableEntityCollider;

    public bool _ToDoor = true;

    void Awake()
    {
        // Searches this object and its ancestors; without a match, every forwarded trigger event
        // throws.
        _InteractableEntityCollider = GetComponentInParent<InteractableEntityCollider>();
    }


    /// <summary>
    /// Objects without IInteractable are not doors; any other IInteractable is, unless it is a
    /// PickupObject or a listed dropped item.
    /// </summary>
    bool IsThisADoor(Collider other)
    {
        IInteractable i = other.GetComponentInParent<IInteractable>();

        if(i == null)
            return false;

        if(i is PickupObject)
            return false;

        // Not a good code. But it works.
        if(i is InteractEntity)
        {
            InteractEntity ie = i as InteractEntity;
            string szName = ie.name;

            // Names must match exactly and case-sensitively, so a renamed dropped item is treated
            // as a door.
            if(string.CompareOrdinal(szName, "DroppedItem_Apple") == 0)
            {
                return false;
            }

            if(string.CompareOrdinal(szName, "DroppedItem_Apple_Yamada") == 0)
            {
                return false;
            }
            if(string.CompareOrdinal(szName, "DroppedItem_CornishHen") == 0)
            {
                return false;
            }

            if(string.CompareOrdinal(szName, "DroppedItem_SpicyChili") == 0)
            {
                return false;
            }

            if(string.CompareOrdinal(szName, "DroppedItem_Money") == 0)
            {
                return false;
            }

            if(string.CompareOrdinal(szName, "DroppedItem_MoneyV1") == 0)
            {
                return false;
            }


        }

        return true;
    }


    void OnTriggerEnter(Collider other)
    {
        bool isDoor = IsThisADoor(other);
        if(_ToDoor == isDoor) // Trying to get either a Door or Non Door Exclusively into the InteractableEntityCollider
        {

            _InteractableEntityCollider.OnTriggerEnter_New(other);
        }
    }
    void OnTriggerStay(Collider other)
    {
        bool isDoor = IsThisADoor(other);
        if(_ToDoor == isDoor) // Trying to get either a Door or Non Door Exclusively into the InteractableEntityCollider
            _InteractableEntityCollider.OnTriggerStay_New(other);
    }
    public void OnTriggerExit(Collider other)
    {
        bool isDoor = IsThisADoor(other);
        if(_ToDoor == isDoor) // Trying to get either a Door or Non Door Exclusively into the InteractableEntityCollider
            _InteractableEntityCollider.OnTriggerExit_New(other);
    }
}
}
