/*
 * Shows one player's character sheet on the phone menu: a portrait, the experience table, one
 * meter per stat, and a grid of consumable slots with a description panel for the hovered slot.
 * Reset finds the player's useables inventory through the character they control, builds and fills
 * the slots at once, then draws the stats. Picking a filled slot removes the item, plays a sound
 * chosen by character, applies the item to the character, shows floating "+N" texts for any stats
 * it raised and redraws the stats. The grid redraws itself two frames later. Moving the cursor
 * only goes to unlocked slots, and the tutorial slide-in blocks both moving and selecting while it
 * is open.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using NaughtyAttributes;
using VALLARIA;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class UI_PhoneScreen_CharacterV2 : UI_MenuScreen_Phone
{

    #region Parameters

        /// <summary>
        /// Links a meter to the attribute it shows; SetStats applies StatBarColor each time it
        /// redraws the meter.
        /// </summary>
        [System.Serializable]
        public class CharacterStat
        {
            public UI_Meter_CharacterStat StatMeter;
            public PlayerAttributeEnum StatToWatch;
            public Color StatBarColor = Color.black;
            
            public void SetStatMeterColor()
            {
                StatMeter.SetSliderColor(StatBarColor);
            }
        }

        [BoxGroup("Portrait Image")]
        [SerializeField]
        private Image _portaitImage;

        /// <summary>
        /// Indexed by the integer value of the character that GlobalSettings reports for the
        /// player, so it needs one sprite for each character value.
        /// </summary>
        [BoxGroup("Portrait Image")]
        [SerializeField]
        private Sprite[] _characterPortraits;

        [BoxGroup("Experience Table")]
        [SerializeField]
        private UI_ExperienceTable _experienceTable;

        /// <summary>
        /// The order matters: CoSpawnStatPlusTexts places its ST, AT, WP, SP, AG and LK texts on
        /// indices 0 to 5 in that order.
        /// </summary>
        [BoxGroup("Character Stats")]
        [SerializeField]
        private CharacterStat[] _characterStats;

        [BoxGroup("Character Stats")]
        [SerializeField]
        private GameObject _statPlusPrefab;
        /// <summary>
        /// Measured in real seconds, so the gap between popups does not depend on Time.timeScale.
        /// </summary>
        [BoxGroup("Character Stats")]
        [SerializeField]
        private float _statPlusSpawnWaitTime;

        [BoxGroup("Character References Inventory")]
        [SerializeField]
        private Image _descItemImage;

        [BoxGroup("Character References Inventory")]
        [SerializeField]
        private TextMeshProUGUI _descItemName;

        [BoxGroup("Character References Inventory")]
        [SerializeField]
        private TextMeshProUGUI _descItemDescription;

        [BoxGroup("Character References Inventory")]
        [SerializeField]
        private TextMeshProUGUI _descItemBonus;

        [BoxGroup("Character References Inventory")]
        [SerializeField]
        private Sprite _blankImage;

        /// <summary>
        /// Built once, by the first UpdateInventoryDisplay(false), with one entry per selectable in
        /// the same order, so a slot index, a selectable index and an inventory item index all mean
        /// the same thing.
        /// </summary>
        private UI_InventoryItemDisplay[] _selectableSlots = null;
        /// <summary>
        /// Stays null until Reset finds both the PlayerManager and this player; while it is null,
        /// UpdateInventoryDisplay returns early.
        /// </summary>
        private PlayerInventory _playerInventory = null;

        /// <summary>
        /// FMOD event paths. OnPlayerSelected picks one by the player's class name, and an empty
        /// path plays nothing.
        /// </summary>
        [SerializeField]
        [EventRef]
        string _kyokoEatSFX = string.Empty;
        [SerializeField]
        [EventRef]
        string _misakoEatSFX = string.Empty;
        [SerializeField]
        [EventRef]
        string _rikiEatSFX = string.Empty;
        [SerializeField]
        [EventRef]
        string _kunioEatSFX = string.Empty;

        /// <summary>
        /// Played when the selected slot holds no item.
        /// </summary>
        [SerializeField]
        [EventRef]
        string _emptySlotSFX = string.Empty;
    #endregion

    #region Initialization
    /// <summary>
    /// If the global inventory is missing, the whole reset is skipped, base.Reset included. The
    /// order of the later steps matters: the inventory is resolved first, then the slots are built
    /// and filled in this frame, and only then are the stats drawn.
    /// </summary>
    public override void Reset()
    {
        if (PlayerGlobalInventory.instance == null)
        {
            Debug.LogError("UI_PhoneScreen_CharacterV2. PlayerGlobalInventory.instance is NULL");
            return;
        }

        base.Reset();

        // On the very first Reset the slot array has not been built yet, so this step is skipped
        // and the hover state is left as the base screen set it.
        if (_selectableSlots != null && _selectableSlots.Length > 0 && _selectableSlots[0] != null)
        {
            for (int i = 0; i < _selectableSlots.Length; i++)
            {
                _selectableSlots[i].InputSelectable.Hovering = false;
            }
            _selectableSlots[0].InputSelectable.Hovering = true;
            _screenManager.SetCurrentSelectable(_selectableSlots[0].InputSelectable);
        }

        // This local value is read fresh from the screen manager's PlayerInput. SetStats and the
        // other handlers use the _playerID that OnEnable caches instead.
        int _playerID = _screenManager.GetComponent<PlayerInput>().PlayerID;
        if (PlayerManager.Instance != null &&
            PlayerManager.Instance.Players[_playerID] != null)
        {
            // The character enum, cast to int, indexes the per-character inventories; only the
            // useables part is kept.
            _playerInventory = PlayerGlobalInventory.instance.PlayerInventories[(int)PlayerManager.Instance.Players[_playerID].ClassNameToPlayerCharacter].UseablesInventory;
        }

        // The portrait comes from GlobalSettings rather than from the Player object, so it is set
        // even when no Player is found.
        _portaitImage.sprite = _characterPortraits[(int)GlobalSettings.instance.GetPlayerCharacter(_playerID)];

        // Passing false builds and fills the slots right away instead of two frames later.
        UpdateInventoryDisplay(false);

        SetStats();
    }

    /// <summary>
    /// Draws each meter from the level and the maximum level of its attribute: the level is shown
    /// as a number and the fill is level/max, then the experience table gets the current level, the
    /// current XP and the next XP amount. If there is no Player for _playerID, nothing is drawn.
    /// </summary>
    protected void SetStats()
    {
        if (PlayerManager.Instance.Players[_playerID] == null)
        {
            return;
        }

        var _attribs = PlayerAttributes.Instance;
        for (int i = 0; i < _characterStats.Length; i++)
        {
            if (PlayerManager.Instance.Players[_playerID] != null)
            {
                int __level = _attribs.GetStatLevel(_characterStats[i].StatToWatch, (int)PlayerManager.Instance.Players[_playerID].ClassNameToPlayerCharacter);
                int _max = _attribs.GetMaxStatLevel(_characterStats[i].StatToWatch, PlayerManager.Instance.Players[_playerID].ClassNameToPlayerCharacter);

                _characterStats[i].StatMeter.SetStatValue(__level);
                // The float casts stop integer division from truncating the fill. For example,
                // level 3 of a maximum of 10 gives a fill of 0.3 instead of 0.
                _characterStats[i].StatMeter.SetValue((float)__level / (float)_max);

                _characterStats[i].SetStatMeterColor();
            }
            
        }
        int _level = _attribs.CurrentLevel((int)PlayerManager.Instance.Players[_playerID].ClassNameToPlayerCharacter);
        int _currXP = _attribs.CurrentXPAmount((int)PlayerManager.Instance.Players[_playerID].ClassNameToPlayerCharacter);
        int _maxXP = _attribs.NextXPAmount((int)PlayerManager.Instance.Players[_playerID].ClassNameToPlayerCharacter);

        _experienceTable.UpdateDisplay(_currXP, _maxXP, _level);
    }

    #endregion

    /// <summary>
    /// The overload without arguments always takes the delayed path.
    /// </summary>
    protected void UpdateInventoryDisplay()
    {
        UpdateInventoryDisplay(true);
    }

    protected void UpdateInventoryDisplay(bool _wait)
    {
        if (_wait)
        {
            // The coroutine waits two end-of-frame yields and then calls this method with false.
            StartCoroutine(CoUpdateInventoryDisplay());
            return;
        }

        if (_playerInventory == null)
        {
            return;
        }

        // On the first build, every slot is locked, then the first MaxItemCount slots are unlocked
        // with true. Later unlocks below pass false. This assumes MaxItemCount is not larger than
        // the number of selectables.
        if (_selectableSlots == null)
        {
            _selectableSlots = new UI_InventoryItemDisplay[_selectables.Count];
            for (int i = 0; i < _selectableSlots.Length; i++)
            {
                _selectableSlots[i] = _selectables[i].GetComponent<UI_InventoryItemDisplay>();
                _selectableSlots[i].LockItem();
            }

            for (int i = 0; i < _playerInventory.MaxItemCount; i++)
            {
                _selectableSlots[i].UnlockItem(true);
            }
        }

        // Each refresh brings the lock state in line with the current capacity. For example, a
        // capacity of 4 with 8 slots leaves slots 0 to 3 unlocked and slots 4 to 7 locked.
        for (int i = 0; i < _selectableSlots.Length; i++)
        {
            if (i < _playerInventory.MaxItemCount)
            {
                if (!_selectableSlots[i].Unlocked)
                {
                    _selectableSlots[i].UnlockItem(false);
                }
            } else
            {
                if (_selectableSlots[i].Unlocked)
                {
                    _selectableSlots[i].LockItem();
                }
            }

        }

        // Called before Items is read, because the loop below indexes Items up to MaxItemCount.
        _playerInventory.MatchInventoryToCount();

        // Filled slots show the item sprite in white, and empty slots show the blank sprite tinted
        // clear. Whichever slot is hovered also fills or clears the description panel.
        for (int i = 0; i < _playerInventory.MaxItemCount; i++)
        {
            if (_playerInventory.Items[i] != null)
            {
                _selectableSlots[i].SetItemDisplay((_playerInventory.Items[i] as Data_InventoryItem).ItemSpriteUI, Color.white);
                if (_selectableSlots[i].InputSelectable.Hovering)
                {
                    SetItemDescription(_playerInventory.Items[i] as Data_InventoryItem);
                }
            } else
            {
                _selectableSlots[i].SetItemDisplay(_blankImage, Color.clear);
                if (_selectableSlots[i].InputSelectable.Hovering)
                {
                    SetItemDescription(null);
                }
            }
        }
        
    }

    /// <summary>
    /// Waits until the end of two frames before redrawing the grid.
    /// </summary>
    protected IEnumerator CoUpdateInventoryDisplay()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        UpdateInventoryDisplay(false);
    }

    /// <summary>
    /// A null item clears the panel and hides the image. Otherwise the panel shows the localized
    /// name and description, plus a bonus line. The bonus line stays "???" until this character has
    /// consumed the item. After that it reads "ST + &lt;StaminaRegen&gt;%" followed by ", Key +
    /// Value" for each added attribute. For example, StaminaRegen 10 and AT 2 gives "ST + 10%, AT +
    /// 2". Six or more attributes collapse into ", All Stats +1".
    /// </summary>
    protected void SetItemDescription(Data_InventoryItem _item)
    {
        if (_item != null)
        {
            _descItemImage.sprite = _item.ItemSpriteUI;
            _descItemImage.color = Color.white;

            _descItemName.text = Localizer.instance.GetTranslatedKey(_item.ItemName, FontType.KOMTITA_BlueOutline, ref _descItemName);
            _descItemDescription.text = Localizer.instance.GetTranslatedKey(_item.ItemDescription, FontType.KOMTXTB, ref _descItemDescription);

            string _bonusString = "???";
            if (PlayerManager.Instance.Players[_playerID] != null && PlayerGlobalInventory.instance.HaveYouConsumedThis(_item, PlayerManager.Instance.Players[_playerID].ClassNameToPlayerCharacter))
            {
                _bonusString = "ST + " + _item.StaminaRegen + "%";

                var ___attributes = _item.GetAddedAttributes();
                if (___attributes.Count < 6)
                {
                    foreach (var ___att in ___attributes)
                    {
                        _bonusString += ", " + ___att.Key + " + " + ___att.Value;
                    }
                } else
                {
                    _bonusString += ", All Stats +1";
                }
            }

            _descItemBonus.text = _bonusString;
        }
        else
        {
            _descItemImage.sprite = _blankImage;
            _descItemImage.color = Color.clear;

            _descItemName.text = string.Empty;
            _descItemDescription.text = string.Empty;
            _descItemBonus.text = string.Empty;
        }
    }

    /// <summary>
    /// Base movement runs only when the target in that direction exists and its slot is unlocked.
    /// Otherwise the method returns without touching the ref flags. The target is expected to carry
    /// a UI_InventoryItemDisplay component.
    /// </summary>
    protected override void OnPlayerMovedDoubleCheck(int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove)
    {

        if (UI_TutorialSlideIn.Instance.Open)
        {
            _makeSound = false;
            _internalMove = false;
            return;
        }

        if (_selectable != null && _selectable.GetNextNav(_dir) != null)
        {
            if (_selectable.GetNextNav(_dir).GetComponent<UI_InventoryItemDisplay>().Unlocked)
            {
                base.OnPlayerMovedDoubleCheck(_player, _dir, ref _selectable, ref _makeSound, ref _internalMove);
            }
        }
    }

    /// <summary>
    /// After the base moves the cursor, only the new selectable is hovered, and the description
    /// shows the inventory item at the same index.
    /// </summary>
    protected override void OnPlayerMoved(int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove)
    {
        base.OnPlayerMoved(_player, _dir, ref _selectable, ref _makeSound, ref _internalMove);

        int ___playerOne = GetSelectableIndex(_selectable);

        for (int i = 0; i < _selectables.Count; i++)
        {
            _selectables[i].ToggleHover(_player, i == ___playerOne);
            if (i == ___playerOne)
            {
                SetItemDescription(_playerInventory.Items[i] as Data_InventoryItem);
            }
        }
    }

    /// <summary>
    /// Input is ignored, with no sound, while the tutorial is open or while the acting player is
    /// missing, dying or dead. The player is looked up by _player, but the inventory used is the
    /// one Reset resolved.
    /// </summary>
    protected override void OnPlayerSelected(int _player, UI_InputSelectable _selectable, ref bool _makeSound)
    {

        if (UI_TutorialSlideIn.Instance.Open)
        {
            _makeSound = false;
            return;
        }

        Player __player = PlayerManager.Instance.Players[_player];
        if (!__player || __player.PlayerDeath.IsDying() || __player.IsDead)
        {
            _makeSound = false;
            return;
        }

        base.OnPlayerSelected(_player, _selectable, ref _makeSound);

        int ___playerOne = GetSelectableIndex(_selectable);
        if (_playerInventory.Items[___playerOne] != null)
        {
            print("Player " + _player + " used " + _playerInventory.Items[___playerOne]);
            var _removedItem = _playerInventory.Items[___playerOne] as Data_InventoryItem;
            // Items whose English name contains this marker are removed in a special way when the
            // quest inventory also holds a matching item. If this inventory has exactly one marked
            // item, the item goes through QuestManager.RemoveQuantumItem and this slot is left
            // alone. If it has more, for example 2, the item is removed from this slot. If the
            // quest inventory holds no match, the item is removed normally.
            if (_playerInventory.Items[___playerOne].ItemNameEnglish.Contains("Merv Double"))
            {
                bool _wasFound = false;
                for (int j = 0; j < Singleton<QuestManager>.instance.QuestInventory.Items.Count; j++)
                {
                    if (Singleton<QuestManager>.instance.QuestInventory.Items[j] != null && Singleton<QuestManager>.instance.QuestInventory.Items[j].ItemNameEnglish.Contains("Merv Double"))
                    {
                        int mercCounter = 0;
                        for (int i = 0; i < _playerInventory.Items.Count; i++)
                        {
                            if (_playerInventory.Items[i] != null && _playerInventory.Items[i].ItemNameEnglish.Contains("Merv Double"))
                            {
                                mercCounter++;
                            }
                        }

                        if (mercCounter == 1)
                        {
                            _wasFound = true;
                            Singleton<QuestManager>.instance.RemoveQuantumItem(_removedItem);
                        }
                        else
                        {
                            _wasFound = true;
                            _removedItem = _playerInventory.RemoveItem(___playerOne) as Data_InventoryItem;
                        }
                    }
                }

                if (!_wasFound)
                {
                    _removedItem = _playerInventory.RemoveItem(___playerOne) as Data_InventoryItem;
                }

            } else
            {
                _removedItem = _playerInventory.RemoveItem(___playerOne) as Data_InventoryItem;
            }

            // The grid is redrawn two frames later so that it reflects the removal.
            StartCoroutine(CoUpdateInventoryDisplay());

            string _eatSound = string.Empty;

            // A class name not in this list leaves the sound empty, so nothing plays.
            switch (__player.ClassName)
            {
                case "Kyoko": 
                    _eatSound = _kyokoEatSFX;
                    break;
                case "Misako":
                    _eatSound = _misakoEatSFX;
                    break;
                case "Riki":
                    _eatSound = _rikiEatSFX;
                    break;
                case "Kunio":
                    _eatSound = _kunioEatSFX;
                    break;
            }

            if (!string.IsNullOrEmpty(_eatSound))
            {
                RCGAudio.instance.PlayOneShot(_eatSound, Vector3.zero);
            }

            // The item is applied to the character of the acting player. The stat popups run only
            // when this returns true, while the meters are redrawn either way.
            bool _weirdBetaTutorialMercApplyCheckLoop = Helper_ApplyItemToPlayer.ApplyItemToPlayer(PlayerManager.Instance.Players[_player].ClassNameToPlayerCharacter, _removedItem);

            if (_weirdBetaTutorialMercApplyCheckLoop)
            {
                StartCoroutine(CoSpawnStatPlusTexts(_removedItem));
            }

            SetStats();

            // Tells the base screen to play its selection sound.
            _makeSound = true;

        } else
        {
            RCGAudio.instance.PlayOneShot(_emptySlotSFX, Vector3.zero);
            Debug.Log("There is no item here! Vibrate phone unhappily?");
        }
    }

    /// <summary>
    /// For each of the six stats with a positive bonus, in the order ST, AT, WP, SP, AG, LK, this
    /// spawns a popup under the matching meter, 20 units to the right, starts its LerpTool, sets
    /// the text to "+N XX" and waits _statPlusSpawnWaitTime before the next one. For example, AT 2
    /// and LK 1 give "+2 AT" on meter 1, a wait, then "+1 LK" on meter 5.
    /// </summary>
    private IEnumerator CoSpawnStatPlusTexts(Data_InventoryItem _removedItem)
    {
        GameObject go = null;

        if (_removedItem.Stat_ST > 0)
        {
            go = Instantiate(_statPlusPrefab, Vector3.zero, Quaternion.identity, _characterStats[0].StatMeter.transform);
            (go.transform as RectTransform).anchoredPosition = new Vector3(20f, 0f);

            go.GetComponent<LerpTool>().Begin();

            go.GetComponentInChildren<TextMeshProUGUI>().text = string.Format("+{0} ST", _removedItem.Stat_ST);

            yield return new WaitForSecondsRealtime(_statPlusSpawnWaitTime);
        }
        if (_removedItem.Stat_AT > 0)
        {
            go = Instantiate(_statPlusPrefab, Vector3.zero, Quaternion.identity, _characterStats[1].StatMeter.transform);
            (go.transform as RectTransform).anchoredPosition = new Vector3(20f, 0f);

            go.GetComponent<LerpTool>().Begin();

            go.GetComponentInChildren<TextMeshProUGUI>().text = string.Format("+{0} AT", _removedItem.Stat_AT);

            yield return new WaitForSecondsRealtime(_statPlusSpawnWaitTime);
        }
        if (_removedItem.Stat_WP > 0)
        {
            go = Instantiate(_statPlusPrefab, Vector3.zero, Quaternion.identity, _characterStats[2].StatMeter.transform);
            (go.transform as RectTransform).anchoredPosition = new Vector3(20f, 0f);

            go.GetComponent<LerpTool>().Begin();

            go.GetComponentInChildren<TextMeshProUGUI>().text = string.Format("+{0} WP", _removedItem.Stat_WP);

            yield return new WaitForSecondsRealtime(_statPlusSpawnWaitTime);
        }
        if (_removedItem.Stat_SP > 0)
        {
            go = Instantiate(_statPlusPrefab, Vector3.zero, Quaternion.identity, _characterStats[3].StatMeter.transform);
            (go.transform as RectTransform).anchoredPosition = new Vector3(20f, 0f);

            go.GetComponent<LerpTool>().Begin();

            go.GetComponentInChildren<TextMeshProUGUI>().text = string.Format("+{0} SP", _removedItem.Stat_SP);

            yield return new WaitForSecondsRealtime(_statPlusSpawnWaitTime);
        }
        if (_removedItem.Stat_AG > 0)
        {
            go = Instantiate(_statPlusPrefab, Vector3.zero, Quaternion.identity, _characterStats[4].StatMeter.transform);
            (go.transform as RectTransform).anchoredPosition = new Vector3(20f, 0f);

            go.GetComponent<LerpTool>().Begin();

            go.GetComponentInChildren<TextMeshProUGUI>().text = string.Format("+{0} AG", _removedItem.Stat_AG);

            yield return new WaitForSecondsRealtime(_statPlusSpawnWaitTime);
        }
        if (_removedItem.Stat_LK > 0)
        {
            go = Instantiate(_statPlusPrefab, Vector3.zero, Quaternion.identity, _characterStats[5].StatMeter.transform);
            (go.transform as RectTransform).anchoredPosition = new Vector3(20f, 0f);

            go.GetComponent<LerpTool>().Begin();

            go.GetComponentInChildren<TextMeshProUGUI>().text = string.Format("+{0} LK", _removedItem.Stat_LK);

            yield return new WaitForSecondsRealtime(_statPlusSpawnWaitTime);
        }
    }

    /// <summary>
    /// Caches the player id from the screen manager's PlayerInput; SetStats and SetItemDescription
    /// read this cached value.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        _playerID = _screenManager.GetComponent<PlayerInput>().PlayerID;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }
}
