/*
 * Looks up the statue quest item by name. If the full-completion event has not been called, it
 * rolls back the collect event and removes the quest's item requirement; otherwise it invokes
 * _questResetEvent.
 */
using UnityEngine;
using UnityEngine.Events;
using NaughtyAttributes;

public class Quest_MayorStatueResetCheck : MonoBehaviour
{
    [SerializeField] RCG_Event _questFullyCompleteEvent;
    [SerializeField] RCG_Event _questCollectEvent;
    [SerializeField] string _mayorStatueItemName;

    [SerializeField] Data_QuestItemRequirement _item;
    [SerializeField] UnityEvent _questResetEvent;

    public void CheckIfFullyDestroyed()
    {
        // Each call overwrites any _item assigned in the inspector.
        _item = InventoryDatabase.instance.GetItem(_mayorStatueItemName) as Data_QuestItemRequirement;

        if (EventManager.instance.GetEventCalled(_questFullyCompleteEvent) == null)
        {
            EventManager.instance.RemoveCalledEvent(_questCollectEvent);
            Singleton<QuestManager>.instance.RemoveQuestItemRequirement(_item);
        }
        else
        {
            _questResetEvent.Invoke();
        }
    }

}
