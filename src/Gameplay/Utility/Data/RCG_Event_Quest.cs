/*
 * Event asset tied to a quest item found by name in an inventory database. The quest is looked up
 * when the event is initialized, and again lazily whenever AssociatedQuest is read with no cached
 * quest. Init and UpdateValues cast their argument to RCG_Event_Quest, so they expect quest
 * events.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RCG_Event_Quest_", menuName = "Assets/Events/Quest", order = 10)]
public class RCG_Event_Quest : RCG_Event
{
    public Data_InventoryDatabase QuestDatabase;
    public string QuestName;

    [SerializeField]
    protected Data_QuestItem _associatedQuest;

    public Data_QuestItem AssociatedQuest
    {
        get
        {
            return _associatedQuest == null ? LoadAssociatedQuest() : _associatedQuest;
        }
    }

    [NaughtyAttributes.Button("Load Associated Quest")]
    public Data_QuestItem LoadAssociatedQuest()
    {
        // With no database assigned, it falls back to the global InventoryDatabase quests and
        // keeps that for later calls.
        if (QuestDatabase == null)
        {
            QuestDatabase = InventoryDatabase.instance.Quests;
        }

        // Null, empty and the literal "Null" all count as no quest name. The method logs an error
        // and returns null without touching the cache.
        if (QuestName == null || QuestName == string.Empty || QuestName == "Null")
        {
            Debug.LogError(EventName + " doesn't have an associated quest! Please check/delete existing save data.");
            return null;
        }

        // Case-insensitive match on the asset name; the first match wins. With no match the cache
        // stays as it was, which is null when this runs from the AssociatedQuest getter.
        for (int i = 0; i < QuestDatabase.ItemList.Count; ++i)
        {
            if (QuestDatabase.ItemList[i].name.ToLower().Equals(QuestName.ToLower()))
            {
                _associatedQuest = QuestDatabase.ItemList[i] as Data_QuestItem;
                break;
            }
        }

        return _associatedQuest;
    }

    public override RCG_Event CreateInstance()
    {
        return ScriptableObject.CreateInstance("RCG_Event_Quest") as RCG_Event_Quest;
    }

    public override void Init(RCG_Event _newData)
    {
        base.Init(_newData);
        QuestName = (_newData as RCG_Event_Quest).QuestName;
        QuestDatabase = (_newData as RCG_Event_Quest).QuestDatabase;

        LoadAssociatedQuest();
    }

    public override void UpdateValues(RCG_Event _newData)
    {
        base.UpdateValues(_newData);

        _associatedQuest = (_newData as RCG_Event_Quest)._associatedQuest;
    }
}
