/*
 * A quest as an item: type and subtype, state, description, location, rewards, and requirements
 * that each count collected objects toward a target. Its look comes from a shared
 * Data_QuestDisplayInfo, chosen by quest type. Collecting goes through UpdateQuest, which matches
 * requirements by object name and bumps their counts. It writes the counts into the PersistentData
 * QuestInventory entry named like this asset, then logs completeness. CanUpdateQuest runs the same
 * matching without changing anything. The quest is also marked fully complete once EventManager
 * reports the event in FullCompleteEventString as called.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "QuestItem", menuName = "Assets/Quests/Quest", order = 1)]
public class Data_QuestItem : Data_Item {
    [SerializeField]
    private Data_QuestDisplayInfo _displayInfo;

    [SerializeField]
	private QuestSuperTypes _questType;

    [SerializeField]
	private QuestSubTypes _questSubType;
		
	[SerializeField]
    private QuestStates _questState;

    [SerializeField]
    private string _description;

    [SerializeField]
    private string _location;

    [SerializeField]
    private float _moneyReward;

    [SerializeField]
    private int _xpReward;

    [SerializeField]
	private Data_Item _rewardItem;

    [BoxGroup("Requirements")]
    [SerializeField]
	private QuestRequirement[] _questRequirements;
	
	[SerializeField]
	private bool _new;

	[SerializeField]
	private string _fullCompleteEventString;

	/// <summary>
	/// Not serialized; SetNew sets it and SetFullNew clears it.
	/// </summary>
	private bool _justNew;

    [SerializeField]
    private string _displayInfoPath = "Assets/Resources/Inventory/Quests/DisplayData/CellUI_QuestDisplayData.asset";



    public Data_QuestDisplayInfo DisplayInfo {
        get { return _displayInfo; }
    }

    /// <summary>
    /// Any type other than Critical uses the optional sprites; the unselected getter below follows
    /// the same rule.
    /// </summary>
    public Sprite BackgroundSpriteSelected
    {
        get {
            return _questType == QuestSuperTypes.Critical ? _displayInfo.CriticalBackgroundColorSelected : _displayInfo.OptionalBackgroundColorSelected;
        }
    }

    public Sprite BackgroundSpriteUnselected
    {
        get
        {
            return _questType == QuestSuperTypes.Critical ? _displayInfo.CriticalBackgroundColorUnselected : _displayInfo.OptionalBackgroundColorUnselected;
        }
    }

    public Color TextColorSelected {
        get { return _displayInfo.TextColorSelected; }
    }

    public Color TextColorUnselected {
        get { return _displayInfo.TextColorUnselected; }
    }

    public Color BackgroundInsideColor {
        get { return GetBackgroundInsideColor(); }
    }

	public QuestSuperTypes QuestType {
		get { return _questType; }
	}

	public QuestSubTypes QuestSubType {
		get { return _questSubType; }
	}

	public QuestStates QuestState {
		get { return _questState; }
		set { _questState = value; }
    }

    public string Description {
		get { return _description; }
	}

	public string Locattion {
		get { return _location; }
	}

	public int XPReward {
		get { return _xpReward; }
	}

	public float MoneyReward {
		get { return _moneyReward; }
	}
	
	public Data_Item RewardItem {
		get { return _rewardItem; }
	}

	public QuestRequirement[] QuestRequirements {
		get { return _questRequirements; }
	}
	
	public bool New {
		get { return _new; }
	}

	public bool JustNew {
		get { return _justNew; }
	}

    public string FullCompleteEventString {
		get { return _fullCompleteEventString; }
	}

    /// <summary>
    /// Sets the state to FullComplete as a side effect when the event has been called; otherwise it
    /// leaves the state unchanged.
    /// </summary>
    public bool IsQuestCompleteViaEvent()
    {
        if (EventManager.instance.GetEventCalled(_fullCompleteEventString) != null)
        {
            _questState = QuestStates.FullComplete;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sets New to true. The requirements array is the row's own array, not a copy, and
    /// _displayInfo is left as the asset already has it.
    /// </summary>
    public override void Init(AllItemData _item)
	{
		base.Init(_item);
		_questType = _item.QuestSuperTypeE;
		_questSubType = _item.QuestSubTypeE;
		_description = _item.Description;
		_location = _item.Location;
		_xpReward = _item.QuestXPReward;
		// The row's int money reward widens to the float field here.
		_moneyReward = _item.QuestMoneyReward;
		_rewardItem = _item.QuestItemRewardD;
		_new = true;
		_questRequirements = _item.QuestRequirements;
		_fullCompleteEventString = _item.FullCompleteEventString;
	}

    /// <summary>
    /// Expects a Data_QuestItem, since the as-cast gives null otherwise. Requirements are rebuilt
    /// one by one through QuestRequirement.Init with counts at zero, so progress on this copy never
    /// touches the source. New and the quest state aren't copied.
    /// </summary>
    public override void Init(Data_Item _item)
    {
        base.Init(_item);
        Data_QuestItem item = _item as Data_QuestItem;
        _displayInfo = item.DisplayInfo;
        _questType = item.QuestType;
        _questSubType = item.QuestSubType;
        _description = item.Description;
        _location = item.Locattion;
        _xpReward = item.XPReward;
        _moneyReward = item.MoneyReward;
        _rewardItem = item.RewardItem;
        _fullCompleteEventString = item.FullCompleteEventString;
        _questRequirements = new QuestRequirement[item.QuestRequirements.Length];
        for(int i = 0; i < _questRequirements.Length; i++)
        {
            _questRequirements[i] = new QuestRequirement();
            _questRequirements[i].Init(item.QuestRequirements[i]);
        }
    }

    /// <summary>
    /// True when some requirement names this item and is not yet full; no count, save or log
    /// changes.
    /// </summary>
    public bool CanUpdateQuest(Data_Item _item)
    {
        return UpdateQuest(_item, true);
    }

    public void UpdateQuest(Data_Item _item)
    {
        UpdateQuest(_item, false);
    }

    /// <summary>
    /// Decrements every requirement whose object name matches, full or not; unlike UpdateQuest it
    /// neither clamps nor saves to PersistentData.
    /// </summary>
    public void RemoveItem(Data_Item _item)
    {
        for (int i = 0; i < _questRequirements.Length; i++)
        {
            if (_questRequirements[i].WhatToCollect.name.Equals(_item.name))
            {
                _questRequirements[i].AmountCollected--;
            }
        }
    }

	/// <summary>
	/// JustNew is set true whatever value is passed.
	/// </summary>
	public void SetNew(bool _newNew)
	{
		_new = _newNew;
		_justNew = true;
    }

	public void SetFullNew()
	{
		_new = false;
        _justNew = false;
    }

	/// <summary>
	/// Complete only when every requirement has reached its target; an empty requirement list
	/// counts as complete. It logs the result in rich-text colour and leaves the quest state
	/// unchanged.
	/// </summary>
	public bool CheckQuestComplete() {
		bool complete = true;
		for(int i = 0; i < _questRequirements.Length; i++) {
			if(_questRequirements[i].AmountCollected < _questRequirements[i].AmountToCollect) {
				complete = false;
			}
		}
		string color = complete ? "green" : "red";
		Debug.Log("<color=" + color + ">Quest Complete: " + complete + "</color>");
		return complete;
	}

    /// <summary>
    /// Only requirements below their target take part. In check mode the first match ends the loop.
    /// In update mode every match is incremented, so two requirements naming the same object both
    /// advance on one item. For example, 2/3 becomes 3/3 and is saved, while a full 3/3 is skipped.
    /// The clamp keeps the count within 0 to AmountToCollect, and the save runs once per
    /// incremented requirement.
    /// </summary>
    protected bool UpdateQuest(Data_Item _item, bool checkCanAdd = false)
    {
        bool itemNeeded = false;
        for (int i = 0; i < _questRequirements.Length; i++)
        {
            if (_questRequirements[i].WhatToCollect.name.Equals(_item.name) && _questRequirements[i].AmountCollected < _questRequirements[i].AmountToCollect)
            {
                if (checkCanAdd)
                {
                    itemNeeded = true;
                    break;
                }
                _questRequirements[i].AmountCollected++;
                _questRequirements[i].AmountCollected = Mathf.Clamp(_questRequirements[i].AmountCollected, 0, _questRequirements[i].AmountToCollect);
                itemNeeded = true;

                SaveRequirementAmountCollected();
            }
        }

        if (!checkCanAdd)
        {
            CheckQuestComplete();
        }
        return itemNeeded;
    }

    private void SaveRequirementAmountCollected()
    {
        // Finds the saved entry whose ItemID equals this asset's name; if there is none, nothing
        // is stored.
        int index = PersistentData.Instance.QuestInventory.FindIndex(x => x.ItemID == name);
        if (index != -1)
        {
            // Counts are stored in requirement order, so the saved list lines up by index with
            // QuestRequirements.
            List<int> amounts = new List<int>();
            foreach (QuestRequirement _req in QuestRequirements)
            {
                int amount = _req.AmountCollected;
                amounts.Add(amount);
            }
            // The entry is read out, changed and written back, so the change also persists if
            // SaveDataInventoryItem is a value type.
            PersistentData.SaveDataInventoryItem temp = PersistentData.Instance.QuestInventory[index];
            temp.AmountCollectedList = amounts;
            PersistentData.Instance.QuestInventory[index] = temp;
        }
    }

    protected Color GetBackgroundInsideColor()
    {
        // Collection quests share the critical inside colour; any other type gets black.
        return (_questType == QuestSuperTypes.Critical) ? _displayInfo.CriticalInsideBackgroundColor : (_questType == QuestSuperTypes.Optional) ? _displayInfo.OptionalInsideBackgroundColor : (_questType == QuestSuperTypes.Collection) ? _displayInfo.CriticalInsideBackgroundColor : Color.black;
    }
}

/// <summary>
/// One collection goal; matching against items is by WhatToCollect's object name.
/// </summary>
[System.Serializable]
public class QuestRequirement{
    public UnityEngine.Object WhatToCollect;
    public string StringToCollect;
    public int AmountToCollect;
	public int AmountCollected;

    /// <summary>
    /// Copies the goal but starts AmountCollected at zero.
    /// </summary>
    public void Init(QuestRequirement _req)
    {
        WhatToCollect = _req.WhatToCollect;
        StringToCollect = _req.StringToCollect;
        AmountToCollect = _req.AmountToCollect;
        AmountCollected = 0;
    }
}
