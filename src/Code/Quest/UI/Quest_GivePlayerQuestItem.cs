/*
 * Gives the player a quest item looked up by name in an inventory database, then fires a collect
 * event and can show the item pickup popup. Start resolves the item once by matching asset names.
 * The two public add methods have the same body. With a delay enabled, a coroutine waits out any
 * pause plus a set time, then re-enters the add path. Touching the trigger can grant the item or
 * invoke a UnityEvent instead.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;
using System.Collections.Generic;
using VALLARIA;
using NaughtyAttributes;
using Rewired;


public class Quest_GivePlayerQuestItem : MonoBehaviour
{
    #region Fields
    [SerializeField]
    private Data_InventoryDatabase _questItemDatabase;
    [SerializeField] private string _questName;
    [SerializeField] private RCG_Event _itemCollectEvent;
    [SerializeField] private bool _waitToAdd;
    [ShowIf("_waitToAdd")]
    [SerializeField] private float _waitTime = 0.025f;
    [SerializeField] private bool _usesTrigger;
    [ShowIf("_usesTrigger")][SerializeField] private bool _useEvent;
    [ShowIf("_usesTrigger")][SerializeField] private UnityEvent _onTriggerEvent;
    [SerializeField] private bool _useItemPickupUI;

    /// <summary>
    /// Set in Start by name match; stays null when no entry matches or the matched entry is not a
    /// Data_QuestItemRequirement, because the as cast yields null.
    /// </summary>
    private Data_QuestItemRequirement _questItemRequirement;
    #endregion

    public void AddQuestItemToInventory()
    {
        if(_waitToAdd)
        {
            StartCoroutine(CoWaitToAdd());
        }
        else
        {
            // The item always goes to PlayerCharacters.Misako.
            PlayerGlobalInventory.instance.ReceiveItem(PlayerCharacters.Misako, _questItemRequirement);
            EventManager.instance.CallEvent(_itemCollectEvent);
            if (_useItemPickupUI)
            {
                List<UI_ItemPickup.ItemPickupDisplay> _itemPickup = new List<UI_ItemPickup.ItemPickupDisplay>();
                // The popup gets a single image entry, with 0 as the second argument.
                _itemPickup.Add(new UI_ItemPickup.ItemPickupDisplay(_questItemRequirement, 0, UI_ItemPickup.ItemPickupDisplayType.Image));
                UI_ItemPickup.Instance.ShowItemPickupMenu(null, _itemPickup);
            }
        }
    }

    public void AddQuestToInventory()
    {

        if (_waitToAdd)
        {
            StartCoroutine(CoWaitToAdd());
        }
        else
        {
            PlayerGlobalInventory.instance.ReceiveItem(PlayerCharacters.Misako, _questItemRequirement);
            EventManager.instance.CallEvent(_itemCollectEvent);
            if (_useItemPickupUI)
            {
                List<UI_ItemPickup.ItemPickupDisplay> _itemPickup = new List<UI_ItemPickup.ItemPickupDisplay>();
                _itemPickup.Add(new UI_ItemPickup.ItemPickupDisplay(_questItemRequirement, 0, UI_ItemPickup.ItemPickupDisplayType.Image));
                UI_ItemPickup.Instance.ShowItemPickupMenu(null, _itemPickup);
            }
        }
    }

    IEnumerator CoWaitToAdd()
    {
        // WaitForSeconds runs on scaled time, so this loop lets the delay start only once the game
        // is unpaused.
        while (Time.timeScale == 0)
        {
            yield return null;
        }
        yield return new WaitForSeconds(_waitTime);
        // Clearing the flag makes the next call take the immediate branch instead of starting
        // another coroutine. It stays cleared, so later calls on this component add at once.
        _waitToAdd = false;
        AddQuestItemToInventory();
    }

    void OnTriggerEnter(Collider _col)
    {
        // Only colliders with a VALLARIA.Player in their parent chain count.
        if (_usesTrigger && _col.GetComponentInParent<VALLARIA.Player>() != null && !_useEvent)
        {
            AddQuestItemToInventory();
        }
        else if(_usesTrigger && _col.GetComponentInParent<VALLARIA.Player>() != null && _useEvent)
        {
            _onTriggerEvent.Invoke();
        }

    }

    private void Start()
    {
        // An empty name logs and returns, leaving _questItemRequirement unset.
        if (string.IsNullOrEmpty(_questName))
        {
            Debug.LogError("Object: " + name + " -- in scene: " + SceneLoader.instance.ActiveScene.SceneName + " says: ");
            Debug.LogError("Quest Item: " + _questName  + " was empty or null. Something's wrong.");
           
            return;
        }

        for (int i = 0; i < _questItemDatabase.ItemList.Count; i++)
        {
            // Exact, case-sensitive comparison; the first match wins.
            if (_questItemDatabase.ItemList[i].name.Equals(_questName))
            {
                _questItemRequirement = _questItemDatabase.ItemList[i] as Data_QuestItemRequirement;
                break;
            }
        }

    }
}
