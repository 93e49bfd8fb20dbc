/*
 * Finds a quest template by asset name in a serialized database at Start and logs a warning if it
 * is absent. On request, it passes the template to the quest manager and fires the configured
 * events.
 */
using UnityEngine;
using UnityEngine.Events;
using VALLARIA;

using Rewired;

public class Quest_GivePlayerQuest : MonoBehaviour
{
    #region fields
    //Reference a database of quests
    [SerializeField]
    private Data_InventoryDatabase _questDatabase;
    //the name of the data quest item
    [SerializeField]
    private string _questName;
    [SerializeField]
    private RCG_Event[] _onQuestGivenEvents;
    private Data_QuestItem _quest;
    #endregion

    public void AddQuestToInventory()
    {
        QuestManager.instance.AddQuestToInventory(_quest);
        // These events fire whether or not the quest manager stored the quest.
        EventManager.instance.CallEvents(_onQuestGivenEvents);
    }


    private void Start()
    {
        for (int i = 0; i < _questDatabase.ItemList.Count; i++)
        {
            if (_questDatabase.ItemList[i].name.Equals(_questName))
            {
                _quest = _questDatabase.ItemList[i] as Data_QuestItem;
                break;
            }
        }
        if (_quest == null)
        {
            Debug.LogWarning("Quest: " + _questName + " was not found! Please double check!");
        }
    }
}
