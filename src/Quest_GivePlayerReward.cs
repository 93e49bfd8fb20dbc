using UnityEngine;
using System.Collections;
using VALLARIA;
using NaughtyAttributes;
using System.Collections.Generic;

public class Quest_GivePlayerReward : MonoBehaviour
{
    #region Fields
    //The name of the quest to be rewarded
    [SerializeField]
    private string _questNameToReward;
    //The actual quest object
    [SerializeField]
    private Data_QuestItem _questToReward;
    [SerializeField] private RCG_Event _eventOnQuestComplete;
    [SerializeField] private bool _onlyGiveAdditionalRewards;
    [SerializeField] private Data_Item[] _additionalRewards;
    [SerializeField] private float _rewardDelay;

    #endregion

    /// <summary>
    /// Starts the reward sequence without checking whether the quest is done.
    /// </summary>
    public void TryGiveRewardNoCheck()
    {
        StartCoroutine(CoGiveReward());
    }
    public void TryGiveReward(bool _skipCheckDone = false)
    {
        // The skip flag bypasses the completion check, but CheckQuestDone is still called first.
        if (QuestManager.instance.CheckQuestDone(_questToReward) || _skipCheckDone)
        {
            StartCoroutine(CoGiveReward());
        }
    }




    IEnumerator CoGiveReward()
    {
        float timer = 0;
        // The extra 0.01 s makes the loop wait at least one frame even with a zero delay. It is
        // added to the field itself, so each run adds another 0.01 s.
        _rewardDelay += 0.01f;
        while (timer < _rewardDelay)
        {
            // Phones are kept closed on every frame of the wait and reopened only once it ends.
            UI_PhoneManager.instance.CanOpenPhones = false;
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        UI_PhoneManager.instance.CanOpenPhones = true;
        QuestManager.instance.FullCompleteQuest(_questToReward);

        if (_eventOnQuestComplete != null)
        {
            EventManager.instance.CallEvent(_eventOnQuestComplete);
        }

        List<UI_ItemPickup.ItemPickupDisplay> _additionals = new List<UI_ItemPickup.ItemPickupDisplay>();
        //if we have additional rewards, let's add them for the passive UI Popup
        if(_additionalRewards.Length > 0)
        {
            foreach(Data_Item _item in _additionalRewards)
            {
                _additionals.Add(new UI_ItemPickup.ItemPickupDisplay(_item, 0, UI_ItemPickup.ItemPickupDisplayType.Image));
            }
        }

        //Are we showing all rewards?
        if (!_onlyGiveAdditionalRewards)
        {
            UI_ItemPickup.Instance.ShowItemPickupMenu(_questToReward, _additionals);
        }
        else
        {
            // The quest is still fully completed above. Passing null leaves only the additional
            // items in the popup.
            UI_ItemPickup.Instance.ShowItemPickupMenu(null, _additionals);
        }
    }


    private void Start()
    {
        //Check if we gave the quest to be rewarded yet or not via the public quest to reward
        if(_questToReward == null)
        {
            // Falls back to looking the quest up by name when no quest object was assigned.
            _questToReward = QuestManager.instance.GetQuestItemByName(_questNameToReward);
        }
    }
}
