/*
 * Keeps each character's inventories (useables, equips and moves), their money, and the per-save
 * records of seen items, seen scenes and consumed items, copying every change into PersistentData
 * so the save reflects it. One instance becomes the shared one and survives scene loads. Awake
 * links the QuestManager on the same GameObject so quest additions and removals are written to
 * PersistentData.QuestInventory. After each scene load, OnLoadingSceneFinished runs
 * InitInventories when the first character's first move slot is empty. Loading a save calls
 * InitFileSpecificData first, then InitSelectedPlayerInventory for each character; money and item
 * changes raise OnInventoryChanged for listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerGlobalInventory : MonoBehaviour, IAssetable
{
	/// <summary>
	/// Indexed by (int)PlayerCharacters; several loops here index it directly for values 0 to 3, so
	/// it needs an entry for each of those four values.
	/// </summary>
	public PlayerFullInventory[] PlayerInventories;
	/// <summary>
	/// Source of the move templates that InitMovesInventory copies into each character's move
	/// inventory.
	/// </summary>
	[SerializeField] private Data_AllInventoryDatabases _allItems;

	/// <summary>
	/// Set by the first instance to be enabled; see OnEnable.
	/// </summary>
	private static PlayerGlobalInventory _instance;

	/// <summary>
	/// Taken from the same GameObject in Awake, so every quest call here depends on Awake having
	/// run.
	/// </summary>
	private QuestManager _questManager;

	/// <summary>
	/// Raised through InventoryChanged after money changes and successful item additions.
	/// </summary>
	public Action OnInventoryChanged;

	/// <summary>
	/// In-memory copy of PersistentData.Instance.SeenItems; every add path here appends to both
	/// lists together.
	/// </summary>
	public List<Data_Item> SeenItems = new List<Data_Item>();
	/// <summary>
	/// Holds lowercase scene names only, as written by AddSeenScene and matched by
	/// HaveYouSeenScene.
	/// </summary>
	private List<string> SeenScenes = new List<string>();
	/// <summary>
	/// Consumed useables per character, mirrored into PersistentData.PlayerConsumedItems by
	/// AddToConsumedItems.
	/// </summary>
	private Dictionary<PlayerCharacters, List<Data_Item>> _consumedItems = new Dictionary<PlayerCharacters, List<Data_Item>>();

    /// <summary>
    /// One flag per character index; once InitMovesInventory sets a flag it stays set for this
    /// object's lifetime, because ResetToDefaults does not clear it.
    /// </summary>
    bool[] alreadyInitializedDontDoItAgainPlease = new bool[4];

	public static PlayerGlobalInventory instance
	{
		get
		{
			return _instance;
		}
	}
	public Data_AllInventoryDatabases AllItems
	{
		get
		{
			return _allItems;
		}
	}
	/// <summary>
	/// A special move is an acquired move with an SPCost above zero; entries that are not
	/// Data_MovesItem fail the cast and are skipped.
	/// </summary>
	public bool HasSpecialMoveAcquired(PlayerCharacters _player)
	{
		PlayerInventory _moveInv = PlayerInventories[(int)_player].MoveInventory;
		for(int i = 0; i < _moveInv.Items.Count; i++)
		{
			Data_MovesItem readMove = (_moveInv.Items[i] as Data_MovesItem);
			if(readMove != null && readMove.Acquired && readMove.SPCost > 0)
			{
				return true;
			}
		}

		return false;
	}
	/// <summary>
	/// Matches each saved move name against the asset names in this character's move inventory;
	/// saved names with no match are skipped.
	/// </summary>
	public void LoadAcquiredMoves(PlayerCharacters _savePlayerID)
	{
		for(int i = 0; i < PersistentData.Instance.AcquiredMoves.Get(_savePlayerID.ToString()).Count; i++)
		{
			Data_Item readItem = PlayerInventories[(int)_savePlayerID].MoveInventory.Items.Find(x => x.name == PersistentData.Instance.AcquiredMoves.Get(_savePlayerID.ToString())[i]);
			if(readItem != null)
			{
				(readItem as Data_MovesItem).AcquireMove();
			}
		}
	}
	public void SaveAcquiredMoves()
	{
		// The index serves as both the character and the PlayerInventories slot for characters 0
		// to 3.
		for(int i = 0; i < 4; i++)
		{
			SaveAcquiredMoves((PlayerCharacters)i, i);
		}
	}
	public void SaveAcquiredMoves(PlayerCharacters _savePlayerID, int _player)
	{
		List<string> newSavedList = new List<string>();
		foreach(Data_Item readItem in PlayerInventories[_player].MoveInventory.Items)
		{
			Data_MovesItem readMove = (readItem as Data_MovesItem);
			if(readMove != null && readMove.Acquired)
			{
				newSavedList.Add(readMove.name);
			}
		}
		// When a character has no acquired moves, nothing is written, so any list already saved
		// for that character stays as it was.
		if(newSavedList.Count > 0)
		{
			PersistentData.Instance.AcquiredMoves.Set(_savePlayerID.ToString(), newSavedList);
		}
	}
	/// <summary>
	/// Clears in-memory state only; the PersistentData lists are left untouched here.
	/// </summary>
	public void ResetToDefaults()
	{
		_questManager.ClearQuests();

		for(int i = 0; i < PlayerInventories.Length; i++)
		{
			PlayerInventories[i].ClearAll();
		}
		_consumedItems.Clear();
		SeenItems.Clear();
		SeenScenes.Clear();
	}
	public void InitFileSpecificData()
	{
		SeenItems.Clear();
		foreach(PersistentData.SaveDataInventoryItem item in PersistentData.Instance.SeenItems)
		{

			// The saved item type picks the database to look in; any type not listed falls back to
			// the useables database.
			switch(item.ItemType)
			{
				case InventoryItemTypes.Equip:
					SeenItems.Add(InventoryDatabase.instance.Equips.GetItem(item.ItemID));
					break;
				case InventoryItemTypes.Move:
					SeenItems.Add(InventoryDatabase.instance.Moves.GetItem(item.ItemID));
					break;
				case InventoryItemTypes.Useable:
					SeenItems.Add(InventoryDatabase.instance.Useables.GetItem(item.ItemID));
					break;
				case InventoryItemTypes.Quest:
					SeenItems.Add(InventoryDatabase.instance.Quests.GetItem(item.ItemID));
					break;
				case InventoryItemTypes.QuestItem:
					SeenItems.Add(InventoryDatabase.instance.QuestsRequired.GetItem(item.ItemID));
					break;
				default:
					SeenItems.Add(InventoryDatabase.instance.Useables.GetItem(item.ItemID));
					break;
			}
			
		}
		// Quests are cleared before the saved ones are replayed, so calling this again does not
		// add them twice.
		_questManager.ClearQuests();
		
		for (int i = 0; i < PersistentData.Instance.QuestInventory.Count; i++)
		{
			PersistentData.SaveDataInventoryItem readItem = PersistentData.Instance.QuestInventory[i];
			Data_QuestItem readingItem = InventoryDatabase.instance.Quests.GetItem(readItem.ItemID) as Data_QuestItem;
			
			// Ends with the last entry in Quests.ItemList whose English name matches, so the quest
			// added below is the list's own object.
			for (int j = 0; j < InventoryDatabase.instance.Quests.ItemList.Count; j++) {
                if (readingItem.ItemNameEnglish == InventoryDatabase.instance.Quests.ItemList[j].ItemNameEnglish)
                {
                    readingItem = InventoryDatabase.instance.Quests.ItemList[j] as Data_QuestItem;
                }
            }
			
		   Data_QuestItem newlyAddedQuest = _questManager.AddQuestToInventory(readingItem);
			
			// Progress is restored by position: requirement j gets saved count j, so the saved
			// list must follow the quest's QuestRequirements order and be at least as long.
			for (int j = 0; j < newlyAddedQuest.QuestRequirements.Length; j++) {
				newlyAddedQuest.QuestRequirements[j].AmountCollected = readItem.AmountCollectedList[j];
			}

		}
		
		SeenScenes.Clear();
		foreach(string scene in PersistentData.Instance.SeenScenes)
		{
			SeenScenes.Add(scene);
		}
	}
    public void InitSelectedPlayerInventory(PlayerCharacters _savePlayerID)
    {
        // Init runs at once; loading the items and everything that depends on them waits for the
        // coroutine below.
        PlayerInventories[(int)_savePlayerID].Init(_savePlayerID);
        StartCoroutine(CoWaitToLoadAllItems(_savePlayerID));
    }

    private System.Collections.IEnumerator CoWaitToLoadAllItems(PlayerCharacters _savePlayerID)
    {
        // Two 0.1-second waits: items load after the first, then level moves, money, consumed
        // items, equips and saved moves are restored after the second, in that order.
        yield return new WaitForSeconds(0.1f);

        PlayerInventories[(int)_savePlayerID].LoadAllItems();

        yield return new WaitForSeconds(0.1f);

        UnlockLevelMoves(_savePlayerID, PersistentData.Instance.Level.Get(_savePlayerID.ToString()));

        PlayerInventories[(int)_savePlayerID].Money = PersistentData.Instance.Money.Get(_savePlayerID.ToString());

        InitConsumedItemsForPlayer(_savePlayerID);
        InitEquipsForPlayer(_savePlayerID);
        // Runs after UnlockLevelMoves, so a character ends with both the level-granted moves and
        // the moves saved as acquired.
        LoadAcquiredMoves(_savePlayerID);

    }

    protected void InitEquipsForPlayer(PlayerCharacters _savePlayerID)
	{
		print("<color=blue>Player Being Saved: "+_savePlayerID+"</color>");
		// Equipped items are stored by the character's int value; the first two entries fill slots
		// 0 and 1, and a missing entry becomes an empty string, which clears that slot.
		List<string> equipList = PersistentData.Instance.EquippedItems.Get((int)_savePlayerID);
		EquipItem(equipList.Count > 0 ? equipList[0] : string.Empty, _savePlayerID, 0);
		EquipItem(equipList.Count > 1 ? equipList[1] : string.Empty, _savePlayerID, 1);
	}
	private void EquipItem(string _itemID, PlayerCharacters _player, int _slot)
	{
		// Null or empty IDs clear the slot; any other ID is looked up in the equips database and
		// cast to Data_EquipItem.
		if(string.IsNullOrEmpty(_itemID))
		{
			VALLARIA.PlayerAttributes.Instance.Players[(int)_player].Equips[_slot] = null;
		}
		else
		{
			Data_EquipItem readItem = (Data_EquipItem)InventoryDatabase.instance.Equips.GetItem(_itemID);
			VALLARIA.PlayerAttributes.Instance.Players[(int)_player].Equips[_slot] = readItem;
		}
	}
	public void InitConsumedItemsForPlayer(PlayerCharacters _savePlayerID)
	{
		// The list is created or emptied before being refilled from the save, so repeated calls
		// leave no duplicates.
		if(!_consumedItems.ContainsKey(_savePlayerID))
		{
			_consumedItems.Add(_savePlayerID, new List<Data_Item>());
		}
		else
		{
			_consumedItems[_savePlayerID].Clear();
		}
		
		foreach(PersistentData.SaveDataInventoryItem item in PersistentData.Instance.PlayerConsumedItems.Get(_savePlayerID.ToString()))
		{
			_consumedItems[_savePlayerID].Add(InventoryDatabase.instance.Useables.GetItem(item.ItemID));
		}
	}

	public bool HasAnyoneConsumedThis(Data_Item _item)
	{
		// True when any character's consumed list holds the item; false when nothing has been
		// loaded or recorded yet.
		foreach(KeyValuePair<PlayerCharacters, List<Data_Item>> pair in _consumedItems)
		{
			if(pair.Value.Contains(_item))
			{
				return true;
			}
		}

		return false;
	}
	public bool HaveYouConsumedThis(Data_Item _item, string _player)
	{
		// Matches the string against the enum names of characters 0 to 3; a name with no match
		// gives false.
		for(int i = 0; i < 4; i++)
		{
			if (((PlayerCharacters)i).ToString() == _player)
			{
				return HaveYouConsumedThis(_item, (PlayerCharacters)i);
			}
		}

		return false;
	}
	public bool HaveYouConsumedThis(Data_Item _item, PlayerCharacters _player)
	{
		// A character with no consumed list yet counts as not having consumed anything.
		if(_consumedItems.ContainsKey(_player))
		{
			return _consumedItems[_player].Contains(_item);
		}
		else
		{
			return false;
		}
	}
	public bool HaveYouSeenThis(Data_Item _item)
	{
		return SeenItems.Contains(_item);
	}
	public bool HaveYouSeenScene(string _sceneName)
	{
		// Lowercased so the lookup matches how AddSeenScene stores names.
		return SeenScenes.Contains(_sceneName.ToLower());
	}
	public void ReceiveMoniesAllternate(QuestSuperTypes _type, float _amount, int _count)
	{
		// Pays the first _count character indices; for example, a _count of 2 pays characters 0
		// and 1, and optional quests add each one's pepper spray bonus.
		for(int i = 0; i < (int)_count; i++)
		{
			if (_type == QuestSuperTypes.Optional)
			{
				float _pepperSprayBoost = VALLARIA.PlayerEquipEffectManager.Instance.PepperSprayEffect((PlayerCharacters)i, _amount);
				ReceiveMonies((PlayerCharacters)i, _amount + _pepperSprayBoost);
				
			}
			else
			{
				ReceiveMonies((PlayerCharacters)i, _amount);
			}
		}
	}
	public void ReceiveMoniesAll(QuestSuperTypes _type, float _amount)
	{
		// Two characters are paid until the game has been beaten at least once, then four.
		for(int i = 0; i < (int)(EventManager.instance.GetHasBeatenGameTimes() > 0 ? 4:2); i++)
		{
			if(_type == QuestSuperTypes.Optional)
			{

				// For optional quests, each active player whose character matches index i gets the
				// pepper spray bonus; a character no active player is using gets the base amount
				// only.
				bool foundUser = false;
				for(int j = 0; j < PlayerManager.Instance.Players.Length; j++)
				{
					if(PlayerManager.Instance.Players[j] != null)
					{
						if((int)PlayerManager.Instance.Players[j].ClassNameToPlayerCharacter == i)
						{
							// Pepper Spray Boost.
							float _pepperSprayBoost = VALLARIA.PlayerEquipEffectManager.Instance.PepperSprayEffect(PlayerManager.Instance.Players[j].ClassNameToPlayerCharacter, _amount);
							ReceiveMonies(PlayerManager.Instance.Players[j].ClassNameToPlayerCharacter, _amount + _pepperSprayBoost);
							foundUser = true;
						}
					}
				}
				if(!foundUser)
				{
					ReceiveMonies((PlayerCharacters)i, _amount);
				}
			}
			else
			{
				ReceiveMonies((PlayerCharacters)i, _amount);
			}
		}
	}
	public void ReceiveMonies(PlayerCharacters _player, float _amount)
	{
		// Adds the money, shows it in the UI, raises the change event, then checks the total
		// against the 5000 achievement threshold.
		PlayerInventories[(int)_player].Money += _amount;

		VALLARIA.UI_TestBed.Instance.AddMoney((int)_player, _amount);

		InventoryChanged();
		
		if(PlayerInventories[(int)_player].Money >= 5000f)
		{
			AchievementTracker.Instance.SetAchievementPercentComplete(AchievementTracker.AchievementList.RiverCityRansom, 1f);
		}
	}
	public void TakeMonies(PlayerCharacters _player, float _amount)
	{
		// Clamped at zero: with 30 held and 50 taken, the result is 0.
		PlayerInventories[(int)_player].Money -= _amount;

		// BucksSpent below grows by the requested amount.
		PlayerInventories[(int)_player].Money = Mathf.Clamp(PlayerInventories[(int)_player].Money, 0f, float.PositiveInfinity);
		
		InventoryChanged();
		PersistentData.Instance.BucksSpent += _amount;
	}
	public void SinglePlayerRemoveMoniesOnDeath(PlayerCharacters _player)
	{
		Debug.Log("Single Player Remove Money:  " + (PlayerInventories[(int)_player].Money * .75f - (PlayerInventories[(int)_player].Money * .75f)%.25f) + " / " + PlayerInventories[(int)_player].Money);
		// Keeps 75% and then rounds down to a multiple of 0.25: 10.2 becomes 7.65, whose remainder
		// is 0.15, leaving 7.5. The log above computes the same value before the change.
		PlayerInventories[(int)_player].Money *= 0.75f;
		var remainder = PlayerInventories[(int)_player].Money%.25f;
		PlayerInventories[(int)_player].Money -= remainder;
		InventoryChanged();
	}
	public void HalfMonies(PlayerCharacters _player)
	{
		Debug.Log("Half Money:  " + (PlayerInventories[(int)_player].Money/2f - (PlayerInventories[(int)_player].Money/2f)%.25f) + " / " + PlayerInventories[(int)_player].Money);
		// Halves and then rounds down to a multiple of 0.25: 7.3 becomes 3.65, whose remainder is
		// 0.15, leaving 3.5.
		PlayerInventories[(int)_player].Money /= 2f;
		var remainder = PlayerInventories[(int)_player].Money % .25f;
		PlayerInventories[(int)_player].Money -= remainder;
		InventoryChanged();
	}
	public List<Data_MovesItem> UnlockLevelMoves(PlayerCharacters _player, int _level)
	{
		// Returns only moves newly acquired on this call, so the list is empty when the level
		// grants nothing new.
		List<Data_MovesItem> acquiredList = new List<Data_MovesItem>();
		for(int i = 0; i < PlayerInventories[(int)_player].MoveInventory.Items.Count; i++)
		{
			Data_MovesItem readItem = PlayerInventories[(int)_player].MoveInventory.Items[i] as Data_MovesItem;
			if(readItem == null) continue;
			if(readItem.AutoAcquired(_level) && readItem.Acquired == false)
			{
				readItem.AcquireMove();
				acquiredList.Add(readItem);
			}
		}
		return acquiredList;
	}
	public void DEBUGUnlockStoreMoves(PlayerCharacters _player, int _level)
	{
		for(int i = 0; i < PlayerInventories[(int)_player].MoveInventory.Items.Count; i++)
		{
			Data_MovesItem readItem = PlayerInventories[(int)_player].MoveInventory.Items[i] as Data_MovesItem;
			if(readItem == null) return;
			// Acquires every move whose store level is at or below _level, including ones already
			// acquired.
			if(readItem.AvailableInStoreLevel <= _level)
			{
				readItem.AcquireMove();
			}
		}
	}
	public bool InventoryContains(string _player, Data_Item _item)
	{
		// Matches the string against the enum names of characters 0 to 3; a name with no match
		// gives false.
		for(int i = 0; i < 4; i++)
		{
			if (((PlayerCharacters)i).ToString() == _player)
			{
				return InventoryContains((PlayerCharacters)i, _item);
			}
		}

		return false;
	}
	public bool InventoryContains(PlayerCharacters _player, Data_Item _item)
	{
		return PlayerInventories[(int)_player].Contains(_item);
	}
	public void ReceiveItemAllternate(Data_Item _item, int _count)
	{
		// Gives the item to the first _count character indices in order.
		for (int i = 0; i < _count; i++)
		{
			ReceiveItem((PlayerCharacters)i, _item);
		}
	}
	public void ReceiveItemAll(Data_Item _item)
	{
		for(int i = 0; i < 4; i++)
		{
			ReceiveItem((PlayerCharacters)i, _item);
		}
	}
	public bool ReceiveItem(PlayerCharacters _player, Data_Item _item)
	{
		// Quest requirement items are counted by the QuestManager, and only a counted pickup hands
		// over its useable and updates the seen lists; every other item goes through AddItem.
		if(_item is Data_QuestItemRequirement)
		{
			bool questUpdated = false;
			questUpdated = _questManager.UpdateQuests((_item as Data_QuestItemRequirement));
			
			if(questUpdated)
			{
				if(((_item as Data_QuestItemRequirement)).AssociatedUseable != null)
				{
					// The pickup was counted above: hand over its useable without counting it again.
					PlayerInventories[(int)_player].UseablesInventory.AddItem(((_item as Data_QuestItemRequirement)).AssociatedUseable, true);
					InventoryChanged();
				}
				
				// The pair is recorded only when neither the requirement nor its useable has been
				// seen yet.
				if(!SeenItems.Contains(_item) && !SeenItems.Contains(((_item as Data_QuestItemRequirement)).AssociatedUseable))
				{
					SeenItems.Add(_item);
					SeenItems.Add(((_item as Data_QuestItemRequirement)).AssociatedUseable);
					PersistentData.Instance.SeenItems.Add(new PersistentData.SaveDataInventoryItem(_item.name, _item.ItemType));
					if((_item as Data_QuestItemRequirement).AssociatedUseable != null)
					{
						PersistentData.Instance.SeenItems.Add(new PersistentData.SaveDataInventoryItem((_item as Data_QuestItemRequirement).AssociatedUseable.name, (_item as Data_QuestItemRequirement).AssociatedUseable.ItemType));
					}
				}
				// Moves are saved after each successful receive; a failed receive returns false
				// without saving.
				SaveAcquiredMoves(_player, (int)_player);
				return questUpdated;
			}
		}
		else
		{
			bool added = AddItem(_player, _item);

			if(added)
			{
				if(!SeenItems.Contains(_item))
				{
					SeenItems.Add(_item);
					PersistentData.Instance.SeenItems.Add(new PersistentData.SaveDataInventoryItem(_item.name, _item.ItemType));
				}
				SaveAcquiredMoves(_player, (int)_player);
				return added;
			}
		}

		return false;
	}
	/// <summary>
	/// _player indexes PlayerManager.Instance.Players, not PlayerCharacters; the inventory is
	/// chosen by that player's character.
	/// </summary>
	public void RemoveQuestItem (int _player, Data_Item _item)
    {
        if (_item == null)
        {
            Debug.LogError("Item is null! Are you sure you're sending in the right data?");
            return;
        }
        print(_item.ItemName);

        // Only useables, equips and quest items can be removed; other types are logged and
        // ignored.
        if (_item.ItemType != InventoryItemTypes.Useable && _item.ItemType != InventoryItemTypes.Equip && _item.ItemType != InventoryItemTypes.QuestItem)
        {
            Debug.LogError("Item cannot be removed! Are you sure you're trying to remove the right type of item?");
            Debug.LogError("Removeables: " + InventoryItemTypes.Useable + " " + InventoryItemTypes.Equip + " " + InventoryItemTypes.QuestItem);
            Debug.LogError("Sent Item Type: " + _item.ItemType);
            return;
        }
            
      PlayerFullInventory inv = PlayerInventories[(int)PlayerManager.Instance.Players[_player].ClassNameToPlayerCharacter];

        switch (_item.ItemType)
        {
            case InventoryItemTypes.Useable:
                inv.UseablesInventory.RemoveItem(_item);
                break;
            case InventoryItemTypes.Equip:
                inv.EquipInventory.RemoveItem(_item);
                break;
            case InventoryItemTypes.QuestItem:
                Data_QuestItemRequirement _customItem = _item as Data_QuestItemRequirement;
                Singleton<QuestManager>.instance.RemoveQuestItemRequirement(_customItem);
                if (_customItem.AssociatedUseable != null)
                {
                    inv.UseablesInventory.RemoveItem(_customItem);
                }
                break;
        }
    }

    public void RemoveItem(PlayerCharacters _player, Data_Item _item)
	{
		if(_item == null)
		{
			Debug.LogError("Item is null! Are you sure you're sending in the right data?");
			return;
		}

		// Only useables, equips and quest items can be removed; other types are logged and
		// ignored.
		if(_item.ItemType != InventoryItemTypes.Useable && _item.ItemType != InventoryItemTypes.Equip && _item.ItemType != InventoryItemTypes.QuestItem)
		{
			Debug.LogError("Item cannot be removed! Are you sure you're trying to remove the right type of item?");
			Debug.LogError("Removeables: "+InventoryItemTypes.Useable+" "+InventoryItemTypes.Equip+" "+InventoryItemTypes.QuestItem);
			Debug.LogError("Sent Item Type: "+_item.ItemType);
			return;
		}
		
		PlayerFullInventory inv = PlayerInventories[(int)_player];

		switch(_item.ItemType)
		{
			case InventoryItemTypes.Useable:
				inv.UseablesInventory.RemoveItem(_item);
				// The QuestManager is told about the removal as well.
				Singleton<QuestManager>.instance.RemoveQuantumItem(_item);
				break;
			case InventoryItemTypes.Equip:
				inv.EquipInventory.RemoveItem(_item);
				break;
			case InventoryItemTypes.QuestItem:
				Data_QuestItemRequirement _customItem = _item as Data_QuestItemRequirement;
				Singleton<QuestManager>.instance.RemoveQuestItemRequirement(_customItem);
				if(_customItem.AssociatedUseable != null)
				{
					inv.UseablesInventory.RemoveItem(_customItem);
				}
				break;
		}
	}

	public bool AddItem(PlayerCharacters _player, Data_Item _item)
	{
		if(_item == null)
		{
			Debug.LogError("Item is null! Are you sure you're sending in the right data?");
			return false;
		}
		
		PlayerFullInventory inv = PlayerInventories[(int)_player];

		bool result = false;

		// Each type checks capacity in its own inventory; useables also update quest progress, and
		// quests are added through the QuestManager rather than a player inventory.
		switch(_item.ItemType)
		{
			case InventoryItemTypes.Useable:
				if(inv.UseablesInventory.CheckCanAddItem(_item))
				{
					inv.UseablesInventory.AddItem(_item, true);
					_questManager.UpdateQuests(_item);
					result = true;
				}
				break;
			case InventoryItemTypes.Equip:
				if(inv.EquipInventory.CheckCanAddItem(_item))
				{
					inv.EquipInventory.AddItem(_item, true);
					result = true;
				}
				break;
			case InventoryItemTypes.Quest:
				if(_questManager.QuestInventory.CheckCanAddItem(_item))
				{
					_questManager.AddQuestToInventory(_item as Data_QuestItem);
					result = true;
				}
				break;
			case InventoryItemTypes.Move:
				// Moves are not added: the first unacquired move whose ItemName matches is marked
				// acquired. The result stays true only when the loop breaks on that match; an
				// empty move list leaves it false.
				for(int i = 0; i < inv.MoveInventory.Items.Count; i++)
				{
					Data_MovesItem readItem = (inv.MoveInventory.Items[i] as Data_MovesItem);
					if(readItem.ItemName.Equals(_item.ItemName) && !readItem.Acquired)
					{
						readItem.AcquireMove();
						result = true;
						break;
					}
					else
					{
						result = false;
					}
				}
				break;
		}

		// On success only, the item is marked seen in memory and in the save, and listeners are
		// told.
		if (result)
		{
			if(!SeenItems.Contains(_item))
			{
				SeenItems.Add(_item);
				PersistentData.Instance.SeenItems.Add(new PersistentData.SaveDataInventoryItem(_item.name, _item.ItemType));
			}

			InventoryChanged();
		}
		return result;
	}
	public void SetUseableSlotCount(PlayerCharacters _playerNumber)
	{
		PlayerFullInventory source = PlayerInventories[(int)_playerNumber];

		// The useable slot count comes from the character's saved level through the attribute
		// data.
		int level = PersistentData.Instance.Level.Get(_playerNumber.ToString());
		source.UseablesInventory.SetInventoryCount(VALLARIA.PlayerAttributes.Instance.AttributeData.GetInventorySlots(level));
	}
	public void AddToConsumedItems(Data_Item _item, string _player)
	{
		// Matches the string against the enum names of characters 0 to 3; a name with no match
		// does nothing.
		for(int i = 0; i < 4; i++)
		{
			if (((PlayerCharacters)i).ToString() == _player)
			{
				AddToConsumedItems(_item, (PlayerCharacters)i);
			}
		}
	}
	public void AddToConsumedItems(Data_Item _item, PlayerCharacters _player)
	{
		// Already-consumed items are skipped, so each item is recorded once per character in
		// memory and in the save.
		if(!HaveYouConsumedThis(_item, _player))
		{
			if(!_consumedItems.ContainsKey(_player))
			{
				_consumedItems[_player] = new List<Data_Item>(){_item};
			}
			else
			{
				_consumedItems[_player].Add(_item);
			}

			PersistentData.Instance.PlayerConsumedItems.Get(_player.ToString()).Add(new PersistentData.SaveDataInventoryItem(_item.name, _item.ItemType));
		}
	}
	public void AddToSeenItems(Data_Item _item)
	{
		// Duplicates are ignored; new items go to both the in-memory and the saved list.
		if(!SeenItems.Contains(_item))
		{
			SeenItems.Add(_item);
			PersistentData.Instance.SeenItems.Add(new PersistentData.SaveDataInventoryItem(_item.name, _item.ItemType));
		}
	}
	public void AddSeenScene(string _sceneName)
	{
		// Lowercased before the check, so names differing only in case count as one scene.
		_sceneName = _sceneName.ToLower();
		if(SeenScenes.Contains(_sceneName))
		{
			return;
		}
		else
		{
			SeenScenes.Add(_sceneName);
			PersistentData.Instance.SeenScenes.Add(_sceneName);
		}
	}
    public void InitMovesInventory(PlayerCharacters _player)
	{
        if (alreadyInitializedDontDoItAgainPlease[(int)_player] == true)
            return;
        alreadyInitializedDontDoItAgainPlease[(int)_player] = true;

		// Each move template whose asset name contains the character's enum name is copied into a
		// new Data_MovesItem with the template's name, so LoadAcquiredMoves and SaveAcquiredMoves
		// can match it by name.
		PlayerInventories[(int)_player].MoveInventory.Clear();

		for(int i = 0; i < _allItems.Moves.ItemList.Count; i++)
		{
			if(_allItems.Moves.ItemList[i].name.Contains(_player.ToString()))	// this is the flakey part
			{
				Data_MovesItem readItem = ScriptableObject.CreateInstance<Data_MovesItem>();
				readItem.Init(_allItems.Moves.ItemList[i]);
				readItem.name = _allItems.Moves.ItemList[i].name;
				PlayerInventories[(int)_player].MoveInventory.AddItem(readItem, true);
			}
		}

		// Grants the moves the character's saved level allows, once the list is built.
		UnlockLevelMoves(_player, PersistentData.Instance.Level.Get(_player.ToString()));
	}
	private void InitInventories()
	{
		// Consumed items and moves are set up here only for the two characters chosen in
		// GlobalSettings.
		InitConsumedItemsForPlayer(GlobalSettings.instance.Player0Character);
		InitConsumedItemsForPlayer(GlobalSettings.instance.Player1Character);

		for(int i = 0; i < PlayerInventories.Length; i++)
		{
			// Each sub-inventory reference is swapped for the component of the matching type on
			// the same GameObject; the slot count waits for the attribute data in a coroutine.
			PlayerInventories[i].UseablesInventory = GetSubInventory(PlayerInventories[i].UseablesInventory, InventoryItemTypes.Useable);
			PlayerInventories[i].EquipInventory = GetSubInventory(PlayerInventories[i].EquipInventory, InventoryItemTypes.Equip);
			PlayerInventories[i].MoveInventory = GetSubInventory(PlayerInventories[i].MoveInventory, InventoryItemTypes.Move);
			StartCoroutine(CoSetUseableSlotCount(PlayerInventories[i].UseablesInventory, (PlayerCharacters)i));
		}

        InitMovesInventory(GlobalSettings.instance.Player0Character);
		InitMovesInventory(GlobalSettings.instance.Player1Character);
		print(PlayerInventories[1].MoveInventory.Items[0].ItemName);
	}
	//Util functions
	protected void InventoryChanged()
	{
		// With no subscribers the delegate is null, so it is checked before invoking.
		if (OnInventoryChanged != null)
		{
			OnInventoryChanged();
		}
	}

	protected PlayerInventory GetSubInventory(PlayerInventory _inv, InventoryItemTypes _type)
	{
		// Searches every PlayerInventory component on the given inventory's GameObject for the
		// requested type; it logs and returns null when none matches.
		PlayerInventory[] invenCollections = _inv.GetComponents<PlayerInventory>();

		foreach(PlayerInventory inv in invenCollections)
		{
			if(inv.InventoryType == _type)
			{
				return inv;
			}
		}
		Debug.Log("UH OH! There's a missing inventory! Double check that!");
		return null;
	}
	protected IEnumerator CoSetUseableSlotCount(PlayerInventory _inv, PlayerCharacters _playerNumber)
	{
		// Waits one frame at a time until the attribute data exists, since SetUseableSlotCount
		// reads from it.
		while(VALLARIA.PlayerAttributes.Instance == null || VALLARIA.PlayerAttributes.Instance.AttributeData == null)
		{
			yield return null;
		}
		SetUseableSlotCount(_playerNumber);
	}

	protected void UpdateInventoryAddRemoveQuestItem(string name, InventoryItemTypes type, bool isAdd)
	{

		// On an add, the quest's current AmountCollected values are saved in requirement order;
		// these are what InitFileSpecificData restores by position.
		if (isAdd)
		{
			Data_QuestItem questInfo = InventoryDatabase.instance.Quests.GetItem(name) as Data_QuestItem;
			List<int> collectedList = new List<int>();

			foreach (QuestRequirement requirement in questInfo.QuestRequirements)
			{
				var readAmount = requirement.AmountCollected;
				collectedList.Add(readAmount);
			}
			PersistentData.Instance.QuestInventory.Add(new PersistentData.SaveDataInventoryItem(name, type, collectedList));

		}
		else
		{
			// On a remove, the first saved entry with the same ID and type is deleted.
			PersistentData.SaveDataInventoryItem _toRemove = PersistentData.Instance.QuestInventory.Find(item => item.ItemID == name && item.ItemType == type);
			PersistentData.Instance.QuestInventory.Remove(_toRemove);
		}
	}

	//Util
	protected void Awake()
	{
		_questManager = GetComponent<QuestManager>();
		// Keeps the saved quest list in step with every add and remove in the quest inventory.
		_questManager.QuestInventory.OnInventoryUpdatedAddRemove += UpdateInventoryAddRemoveQuestItem;
	}

	protected void OnEnable()
	{
		// The first enabled instance becomes the shared one; any later copy destroys its
		// GameObject.
		if(_instance == null)
		{
			_instance = this;
		}
		else
		{
			GameObject.Destroy(gameObject);
		}

		SceneLoader.instance.OnLoadingSceneFinished += OnLoadingSceneFinished;
		GameObject.DontDestroyOnLoad(this);
	}
	protected void OnLoadingSceneFinished()
	{
		// Inventories are set up when the first character's first move slot is empty.
		if(PlayerInventories[0].MoveInventory.Items[0] == null)
		{
			InitInventories();
		}
	}
}
