/*
 * After a delay, completes a quest and shows the reward pickup menu. The reward is given either
 * unconditionally or only once a check event has fired its maximum number of times. Start looks
 * the quest up by name when no quest asset is assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using NaughtyAttributes;
using System.Collections.Generic;
using System.Collections;
using VALLARIA;

// Only used if a collection quest is required to be completed before reward.
public class Quest_CollectionReward : MonoBehaviour
{
    [SerializeField]
    RCG_Event _checkEvent = null;
    [SerializeField]
    string _questNameToReward;
    [SerializeField]
    Data_QuestItem _questToReward = null;
    [SerializeField]
    RCG_Event _eventOnQuestComplete;

    [SerializeField]
    bool _onlyGiveAdditionalRewards = false;
    [SerializeField]
    Data_Item[] _additionalRewards;

    [SerializeField]
    float _rewardDelay;

    public void TryGiveRewardNoCheck()
    {
        StartCoroutine(CoGiveReward());
    }

    public void TryGiveReward(bool _skipCheckDone = false)
    {
        // With MaxFires 3, two fires give nothing and the third allows the reward. Without a check
        // event, this method never rewards.
        if (_checkEvent != null && EventManager.instance.GetEventTimesFired(_checkEvent) >= _checkEvent.MaxFires)
        {
            StartCoroutine(CoGiveReward());
        }
    }

    IEnumerator CoGiveReward()
    {
        // The delay runs before the quest is completed, so deactivating the object during the wait
        // stops the coroutine and cancels the whole reward.
        yield return new WaitForSeconds(_rewardDelay);

        Singleton<QuestManager>.instance.FullCompleteQuest(_questToReward);

        if (_eventOnQuestComplete != null)
        {
            EventManager.instance.CallEvent(_eventOnQuestComplete);
        }

        List<UI_ItemPickup.ItemPickupDisplay> additionals = new List<UI_ItemPickup.ItemPickupDisplay>();

        if (_additionalRewards.Length > 0)
        {
            foreach (Data_Item _item in _additionalRewards)
            {
                // Each extra item is wrapped as an image-style display entry for the pickup menu.
                additionals.Add(new UI_ItemPickup.ItemPickupDisplay(_item, 0, UI_ItemPickup.ItemPickupDisplayType.Image));
            }
        }

        if (_onlyGiveAdditionalRewards == false)
        {
            UI_ItemPickup.Instance.ShowItemPickupMenu(_questToReward, additionals);
        }
        else
        {
            // Passing null shows only the additional items, while the quest has still been fully
            // completed above.
            UI_ItemPickup.Instance.ShowItemPickupMenu(null, additionals);
        }
    }

    private void Start()
    {
        if (_questToReward == null)
        {
            _questToReward = Singleton<QuestManager>.instance.GetQuestItemByName(_questNameToReward);
        }
    }
}
