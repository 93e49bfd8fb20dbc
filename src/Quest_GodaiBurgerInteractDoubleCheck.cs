/*
 * Once the collect event has been called, keeps a quest NPC interactable and a blocking object
 * active only while the burger item is in either player's inventory.
 */
using VALLARIA;
using UnityEngine;

public class Quest_GodaiBurgerInteractDoubleCheck : MonoBehaviour
{
    [SerializeField]
    InteractEntity_QuestNPC _questNPC = null;
    [SerializeField]
    GameObject _colliderToDisable = null;
    [SerializeField]
    RCG_Event _collectBurgerEvent = null;

    [SerializeField]
    Data_Item _burgItem;

    bool _burgCollected;

    private void Update()
    {
        // Requiring a timeScale of exactly 1 skips the check whenever time is paused or scaled.
        if(_burgCollected && Time.timeScale == 1f)
        {
            bool _propertyFound = false;
            if(PlayerManager.Instance.Players[0] != null)
            {
                if(PlayerGlobalInventory.instance.InventoryContains( PlayerManager.Instance.Players[ 0 ].ClassName, _burgItem ))
                {
                    _propertyFound = true;
                }
			}

            if (PlayerManager.Instance.Players[1] != null && !_propertyFound)
            {
                if (PlayerGlobalInventory.instance.InventoryContains(PlayerManager.Instance.Players[1].ClassName, _burgItem))
                {
                    _propertyFound = true;
                }
            }

            // The object and the NPC interaction follow the same result: both on when the item is
            // found and both off otherwise.
            _colliderToDisable.SetActive(_propertyFound);
            _questNPC.CanInteract = _propertyFound;
        }
    }

    private void OnEnable()
    {
        //event manager is getting destroyed
        if (EventManager.instance != null)
        {
            // Read only on enable. When EventManager is missing, the previous value stays.
            _burgCollected = EventManager.instance.GetEventCalled(_collectBurgerEvent) != null;

        }
    }
}
