/*
 * Keeps live copies of quests in a slot inventory and drives their state. Quest templates from the
 * database are copied into new instances when given, and later lookups match live copies by
 * ItemName, so callers may pass either the template or the copy. Collecting items updates matching
 * quest requirements and raises update and gather-complete callbacks. Full completion sets the
 * state, sends an analytics event, updates an achievement ratio and, one frame later, raises the
 * completed callback. Losing a useable rolls back the related requirement and removes that useable
 * from character inventories.
 */
using UnityEngine;
using System.Collections.Generic;
using VALLARIA;
using System;
using System.Collections;

public class QuestManager : Singleton<QuestManager>
{

    public Data_InventoryDatabase QuestDatabase;
    public PlayerInventory QuestInventory;

    /// <summary>
    /// Requirement that UpdateQuestForced sends through UpdateQuests.
    /// </summary>
    public Data_QuestItemRequirement TEMPOBJECT;

    public Action<Data_QuestItem> OnQuestReceived;
    public Action<Data_QuestItem, Data_QuestItemRequirement> OnQuestUpdated;
    public Action<Data_QuestItem> OnQuestGatherCompleted;
    public Action<Data_QuestItem> OnQuestCompleted;

    /// <summary>
    /// Quests counted for the achievement ratio in FullCompleteQuest.
    /// </summary>
    public List<Data_QuestItem> GodaiQuests = new List<Data_QuestItem>();

    #region Methods

    public Data_QuestItem GetQuestItemByName(string _questName)
    {
        Data_QuestItem _quest = null;
        // Matches the asset name, not ItemName, and takes the first hit; the result is null if
        // nothing matches or the entry is not a Data_QuestItem.
        for (int i = 0; i < QuestDatabase.ItemList.Count; i++)
        {
            if (QuestDatabase.ItemList[i].name.Equals(_questName))
            {
                _quest = QuestDatabase.ItemList[i] as Data_QuestItem;
                break;
            }
        }

        return _quest;
    }

    public void ClearQuests()
    {
        // Only nulls slots; quest states and callbacks are left as they are.
        QuestInventory.Clear();
    }

    void AnalyticsComplete(Data_QuestItem quest)
    {
        if (quest == null)
        {
            return;
        }

        // Socialite and any type not listed leave this empty, so no analytics event is sent for
        // them.
        string _type = string.Empty;
        switch (quest.QuestType)
        {
            case QuestSuperTypes.Critical:
                _type = "MandatoryQuestComplete";
                break;
            case QuestSuperTypes.Collection:
            case QuestSuperTypes.Optional:
                _type = "OptionalQuestComplete";
                break;
            case QuestSuperTypes.Socialite:
                _type = string.Empty;
                break;
            default:
                break;
        }

        if (!string.IsNullOrEmpty(_type))
        {
            Dictionary<string, object> _data = new Dictionary<string, object>() { { "QuestName", quest.ItemName } };

            RCGAnalytics.instance.Event(_type, _data);
        }

    }

    /// <summary>
    /// Completes the quest entirely.
    /// </summary>
    /// <param name="_questDone">Data_QuestItem object.</param>
    public void FullCompleteQuest(Data_QuestItem _questDone)
    {
        // Works on the live copy; if the quest was never added, nothing happens.
        Data_QuestItem _quest = GetQuestActual(_questDone);
        if (_quest != null)
        {
            _quest.QuestState = QuestStates.FullComplete;

            AnalyticsComplete(_quest);

            // The coroutine receives the object passed in, not the live copy, so that object's
            // state is the one that becomes Complete a frame later.
            StartCoroutine(CoQuestCompleteDelay(true, _questDone));


            //Shameless achievement tracker
            int _count = 0;

            if (GodaiQuests.Count > 0)
            {
                // For each tracked quest, scans the inventory for copies with the same English
                // name; a complete copy adds one, and an incomplete one stops the scan for that
                // quest.
                foreach (Data_QuestItem quest in GodaiQuests)
                {
                    for (int i = 0; i < QuestInventory.Items.Count; i++)
                    {
                        if (QuestInventory.Items[i] != null && quest != null &&
                            quest.ItemNameEnglish == QuestInventory.Items[i].ItemNameEnglish)
                        {
                            if ((QuestInventory.Items[i] as Data_QuestItem).CheckQuestComplete())
                            {
                                _count++;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }

            float _val = ((float)_count / (float)GodaiQuests.Count);
            if (_val > 0.98f)
            {
                _val = 1.0f;
            }

            // Reports the share of tracked quests found complete; for example, 3 of 4 gives 0.75.
            AchievementTracker.Instance.SetAchievementPercentComplete(AchievementTracker.AchievementList.HelpanOldPal, (float)_count / (float)GodaiQuests.Count);
        }
    }

    public bool CheckQuestCompleted(Data_QuestItem _questDone)
    {
        bool _complete = false;

        Data_QuestItem _quest = GetQuestActual(_questDone);

        if (_quest != null)
        {
            // Completed means the FullComplete state that FullCompleteQuest sets.
            _complete = (_quest.QuestState == QuestStates.FullComplete);
        }

        return _complete;
    }

    public bool CheckQuestDone(Data_QuestItem _questDone)
    {
        bool _done = false;

        Data_QuestItem _quest = GetQuestActual(_questDone);

        if (_quest != null)
        {
            // Done asks the quest itself through CheckQuestComplete instead of reading QuestState.
            _done = _quest.CheckQuestComplete();
        }

        return _done;
    }

    public Data_QuestItem GetQuestActual(Data_QuestItem _questDone)
    {
        for (int i = 0; i < QuestInventory.Items.Count; i++)
        {
            if (QuestInventory.Items[i] != null)
            {
                Data_QuestItem _quest = QuestInventory.Items[i] as Data_QuestItem;
                // Matches by ItemName and returns the first live copy, or null when none matches.
                if (_questDone.ItemName.Equals(_quest.ItemName))
                {
                    return _quest;
                }
            }
        }
        return null;
    }

    public Data_QuestItem AddQuestToInventory(Data_QuestItem _newQuest)
    {
        // A new instance is created and initialised from the template, so the state set below
        // lands on this copy and not on the database asset; the asset name is copied for
        // name-based lookups.
        Data_QuestItem _quest = (Data_QuestItem)ScriptableObject.CreateInstance("Data_QuestItem");
        _quest.Init(_newQuest);

        _quest.name = _newQuest.name;

        // If the inventory refuses the quest (wrong type, no free slot, or a duplicate name when
        // duplicates are off), the copy is still returned, but it is not stored, its state is not
        // set and no callback fires.
        if (QuestInventory.CheckCanAddItem(_quest))
        {
            QuestInventory.AddItem(_quest);
            _quest.QuestState = QuestStates.InProgress;
            if (OnQuestReceived != null)
            {
                OnQuestReceived(_quest);
            }
        }

        return _quest;
    }

    public Data_QuestItem AddQuestToInventoryDirect(Data_QuestItem _newQuest)
    {
        if (_newQuest == null)
        {
            return null;
        }
        Data_QuestItem _quest = (Data_QuestItem)ScriptableObject.CreateInstance("Data_QuestItem");
        _quest.Init(_newQuest);

        _quest.name = _newQuest.name;

        // Skips CheckCanAddItem, does not set InProgress and raises no OnQuestReceived; AddItem
        // still leaves the quest unstored when no slot is free.
        QuestInventory.AddItem(_quest);

        return _quest;
    }

    public void UpdateQuestForced()
    {
        UpdateQuests(TEMPOBJECT);
    }

    /// <summary>
    /// When a useable is removed from the game, update the quest item to reflect her not having that item
    /// </summary>
    /// <param name="_item"></param>
    public void RemoveQuantumItem(Data_Item _item)
    {
        for (int i = 0; i < QuestInventory.Items.Count; i++)
        {
            if (QuestInventory.Items[i] == null)
            {
                continue;
            }
            // Rolls back each requirement whose linked useable has the lost item's ItemName and
            // has some progress; requirements with nothing collected are left alone.
            for (int j = 0; j < (QuestInventory.Items[i] as Data_QuestItem).QuestRequirements.Length; j++)
            {
                QuestRequirement _req = (QuestInventory.Items[i] as Data_QuestItem).QuestRequirements[j];
                if ((_req.WhatToCollect as Data_QuestItemRequirement).AssociatedUseable != null &&
                    (_req.WhatToCollect as Data_QuestItemRequirement).AssociatedUseable.ItemName.Equals(_item.ItemName) &&
                    _req.AmountCollected > 0
                    )
                {
                    RemoveQuestItemRequirement(_req.WhatToCollect as Data_QuestItemRequirement);
                }
            }
        }
    }

    public void RemoveQuestItemRequirement(Data_QuestItemRequirement _message)
    {
        if (_message.AssociatedQuest == null)
        {
            return;
        }

        // Finds the quest named by the requirement, takes the requirement's progress off it, then
        // removes the linked useable from every character that holds it.
        for (int i = 0; i < QuestInventory.Items.Count; i++)
        {
            if (QuestInventory.Items[i] == null)
            {
                continue;
            }
            if (QuestInventory.Items[i].ItemName.Equals(_message.AssociatedQuest.ItemName))
            {
                (QuestInventory.Items[i] as Data_QuestItem).RemoveItem(_message);
                if (_message.AssociatedUseable != null)
                {
                    // Indexes 0 to 3 are cast to PlayerCharacters, covering those four character
                    // values.
                    for (int j = 0; j < 4; j++)
                    {
                        if (PlayerGlobalInventory.instance.InventoryContains(((PlayerCharacters)j).ToString(), _message.AssociatedUseable))
                        {
                            PlayerGlobalInventory.instance.RemoveItem((PlayerCharacters)j, _message.AssociatedUseable);
                        }
                    }
                }
            }
        }
    }

    public bool UpdateQuests(Data_Item _item)
    {
        for (int i = 0; i < QuestInventory.Items.Count; i++)
        {
            if (QuestInventory.Items[i] == null)
            {
                continue;
            }
            for (int j = 0; j < (QuestInventory.Items[i] as Data_QuestItem).QuestRequirements.Length; j++)
            {
                QuestRequirement _req = (QuestInventory.Items[i] as Data_QuestItem).QuestRequirements[j];
                // Only the first requirement across all quests that matches the item's ItemName is
                // used, and the result comes from the requirement overload; false means no
                // requirement matched.
                if ((_req.WhatToCollect as Data_QuestItemRequirement).AssociatedUseable != null && (_req.WhatToCollect as Data_QuestItemRequirement).AssociatedUseable.ItemName.Equals(_item.ItemName))
                {
                    return UpdateQuests(_req.WhatToCollect as Data_QuestItemRequirement);
                }
            }
        }

        return false;
    }

    public bool UpdateQuests(Data_QuestItemRequirement _message)
    {
        bool _complete = false;
        for (int i = 0; i < QuestInventory.Items.Count; i++)
        {
            if (QuestInventory.Items[i] == null)
            {
                continue;
            }
            // Every quest that accepts the requirement is updated, not just the first, and true is
            // returned if any was.
            if ((QuestInventory.Items[i] as Data_QuestItem).CanUpdateQuest(_message))
            {
                (QuestInventory.Items[i] as Data_QuestItem).UpdateQuest(_message as Data_Item);
                if (OnQuestUpdated != null)
                {
                    OnQuestUpdated(QuestInventory.Items[i] as Data_QuestItem, _message);
                }
                // Gather-complete fires when this update leaves the quest's requirements met.
                if((QuestInventory.Items[i] as Data_QuestItem).CheckQuestComplete())
                {
                    if (OnQuestGatherCompleted != null)
                    {
                        OnQuestGatherCompleted(QuestInventory.Items[i] as Data_QuestItem);
                    }
                }
                _complete = true;
            }
        }

        return _complete;
    }

    protected IEnumerator CoQuestCompleteDelay(bool _questComplete, Data_QuestItem _questDone)
    {
        // Waits one frame before raising the completed callback.
        yield return null;
        if (_questComplete)
        {
            // The state becomes Complete only when a listener is subscribed; with none, the passed
            // object's state is not changed here.
            if (OnQuestCompleted != null)
            {
                _questDone.QuestState = QuestStates.Complete;
                OnQuestCompleted(_questDone);
            }
        }
    }
    #endregion
    protected void Awake()
    {

    }

    protected void OnDestroy()
    {
    }
}
