/*
 * Completes a quest and shows its reward popup after _rewardDelay. TryGiveReward first requires
 * _checkEvent to have fired at least MaxFires times and the quest to be done, or the skip flag to
 * be set. TryGiveRewardNoCheck skips every check. Start resolves the quest by name when none is
 * assigned.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using NaughtyAttributes;

public class Quest_SabuStatueReward : MonoBehaviour
{
    [SerializeField] RCG_Event _checkEvent;
    [SerializeField] string _questNameToReward;
    [SerializeField] Data_QuestItem _questToReward;
    [SerializeField] RCG_Event _eventOnQuestComplete;

    [SerializeField] bool _onlyGiveAdditionalRewards;
    [SerializeField] Data_Item[] _additionalRewards;

    [SerializeField] float _rewardDelay;

    public void TryGiveRewardNoCheck()
    {
        StartCoroutine(CoGiveReward());
    }

    public void TryGiveReward(bool _skipCheckDone = false)
    {
        if (_checkEvent)
        {
            int fullyDestroyedCount = EventManager.instance.GetEventTimesFired(_checkEvent);

            // For example, with MaxFires 3, two fires stop here and a third passes on to the quest
            // check.
            if (fullyDestroyedCount >= _checkEvent.MaxFires)
            {
                if (Singleton<QuestManager>.instance.CheckQuestDone(_questToReward) == true || _skipCheckDone == true)
                {
                    StartCoroutine(CoGiveReward());
                }
            }
        }
    }

    IEnumerator CoGiveReward()
    {
        yield return new WaitForSeconds(_rewardDelay);
        // The quest is fully completed even when _onlyGiveAdditionalRewards is set; that flag only
        // leaves the quest item out of the popup.
        Singleton<QuestManager>.instance.FullCompleteQuest(_questToReward);

        if (_eventOnQuestComplete != null)
        {
            EventManager.instance.CallEvent(_eventOnQuestComplete);
        }

        List<UI_ItemPickup.ItemPickupDisplay> additionals = new List<UI_ItemPickup.ItemPickupDisplay>();

        // An empty _additionalRewards gives an empty list, so the popup shows only the quest item.
        if (_additionalRewards.Length > 0)
        {
            foreach (var reward in _additionalRewards)
            {
                additionals.Add(new UI_ItemPickup.ItemPickupDisplay(reward, 0, UI_ItemPickup.ItemPickupDisplayType.Image));
            }
        }

        if (!_onlyGiveAdditionalRewards)
        {
            UI_ItemPickup.Instance.ShowItemPickupMenu(_questToReward, additionals);
        }
        else
        {
            UI_ItemPickup.Instance.ShowItemPickupMenu(null, additionals);
        }
    }

    void Start()
    {
        if (_questToReward == null)
        {
            _questToReward = Singleton<QuestManager>.instance.GetQuestItemByName(_questNameToReward);
        }
    }
}
