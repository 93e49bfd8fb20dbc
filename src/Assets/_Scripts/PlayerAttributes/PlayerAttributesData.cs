/*
 * Tracks each character's level, XP, bonus stat points and timed special effects, and turns them
 * into effective stat levels and values. A single PlayerAttributes component holds one Attributes
 * record per character, indexed by the integer value of PlayerCharacters. GainXP adds XP and calls
 * LevelUp once the requirement is met. LevelUp then refreshes inventory slots and unlocked moves,
 * notifies the on-field player object and the UI, raises OnLevelChange and saves through
 * PersistentData. Stat levels add the table value for the character level, the Added bonus fields
 * read by reflection and an equip modifier, clamped to 1..50. Update counts effect timers down and
 * removes expired effects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

namespace VALLARIA
{
    

    /// <summary>
    /// Pairs an active special effect with its remaining time in seconds. Update subtracts frame
    /// time from timer and removes the handle once it reaches zero or below.
    /// </summary>
    [System.Serializable]
    public class UseableSpecialEffectHandle
    {
        public float timer;
        public UseableSpecialEffect effect = UseableSpecialEffect.InfiniteSP20Seconds;

        public UseableSpecialEffectHandle(UseableSpecialEffect effect, float duration)
        {
            this.effect = effect;
            this.timer = duration;
        }
    }

    /// <summary>
    /// Instance is assigned only in OnEnable. Players needs an entry for every PlayerCharacters
    /// value that callers use as an index.
    /// </summary>
    public class PlayerAttributes : MonoBehaviour, IAssetable
    {
        #region Public Variables

        public static PlayerAttributes Instance;
        public PlayerData_Attributes AttributeData;
        /// <summary>
        /// Indexed by (int)PlayerCharacters. DebugGainEXPAll and GainXPAll assume at least four
        /// entries when they loop over fixed counts.
        /// </summary>
        public Attributes[] Players;
        #endregion

        public PlayerCharacters DEBUG_Character_XPGain;
        public int DEBUG_XPGain;

        /// <summary>
        /// Called with the character and its new level. LevelUp raises it once per level gained, so
        /// one GainXP that carries over into further levels raises it several times.
        /// </summary>
        public System.Action<PlayerCharacters, int> OnLevelChange;

        #region Debug Functions

        [Button("Clear Player Stats")]
        public void ClearPlayerStats()
        {
            for (int i = 0; i < Players.Length; i++)
            {
                Players[i].Clear();
            }
        }

        [Button("Debug Gain EXP")]
        public void DebugGainEXP()
        {
            int p = (int)DEBUG_Character_XPGain;

            print("Level Before: " + Players[p].Level);
            print("Current EXP Before:  " + Players[p].CurrentXPAmount);

            GainXP(DEBUG_Character_XPGain, DEBUG_XPGain);

            print("Level After: " + Players[p].Level);
            print("Current EXP After: " + Players[p].CurrentXPAmount);
            print("Total EXP gained " + Players[p].TotalXPEarned);
        }

        [Button("Debug Gain EXP All")]
        public void DebugGainEXPAll()
        {
            // Loops over a fixed four characters, not Players.Length.
            for (int i = 0; i < 4; i++)
            {
                print("Level Before: " + Players[i].Level);
                print("Current EXP Before:  " + Players[i].CurrentXPAmount);

                GainXP((PlayerCharacters)i, DEBUG_XPGain);

                print("Level After: " + Players[i].Level);
                print("Current EXP After: " + Players[i].CurrentXPAmount);
                print("Total EXP gained " + Players[i].TotalXPEarned);
            }
        }

        [Button("Debug Print Player Stats")]
        public void DebugPrintPlayerStats()
        {
            print("Player Level: " + Players[0].Level);
            print("--- Stamina --- \n Level " + GetStatLevel(PlayerAttributeEnum.Stamina, 0) + " | Value " + GetStatValue(PlayerAttributeEnum.Stamina, 0));
            print("--- Special --- \n Level " + GetStatLevel(PlayerAttributeEnum.Special, 0) + " | Value " + GetStatValue(PlayerAttributeEnum.Special, 0));
            print("--- Agility --- \n Level " + GetStatLevel(PlayerAttributeEnum.Agility, 0) + " | Value " + GetStatValue(PlayerAttributeEnum.Agility, 0));
            print("--- Weapons --- \n Level " + GetStatLevel(PlayerAttributeEnum.Weapons, 0) + " | Value " + GetStatValue(PlayerAttributeEnum.Weapons, 0));
            print("--- Attack --- \n Level " + GetStatLevel(PlayerAttributeEnum.Attack, 0) + " | Value " + GetStatValue(PlayerAttributeEnum.Attack, 0));
            print("--- Luck --- \n Level " + GetStatLevel(PlayerAttributeEnum.Luck, 0) + " | Value " + GetStatValue(PlayerAttributeEnum.Luck, 0));
            print("--- Inventory Slots --- \n Slots " + GetInventorySlots(PlayerCharacters.Misako));
            print("--- Current XP --- \n XP " + Players[0].CurrentXPAmount);
            print("--- Player XP Required --- \n XP " + RequiredXPToLevel(PlayerCharacters.Misako));
            print("--- XP Left --- \n XP " + XPLeftToLevel(PlayerCharacters.Misako));

        }

        #endregion

        #region Retreive Data

        public int CurrentXPAmount(int _player)
        {
            return Players[_player].CurrentXPAmount;
        }

        public int NextXPAmount(int _player)
        {
            return AttributeData.GetXPRequired(Players[_player].Level);
        }

        public int CurrentLevel(int _player)
        {
            return Players[_player].Level;
        }

        /// <summary>
        /// Applies the same modifiers and clamp as GetStatLevel, then asks AttributeData for that
        /// level's value. The result comes back as object, so callers must cast it.
        /// </summary>
        public object GetStatValue(PlayerAttributeEnum _stat, int _player)
        {
            int level = GetStatLevel(_stat, _player);
            object value = AttributeData.GetStatValue(_stat, level);

            return value;
        }

        /// <summary>
        /// Adds three parts and clamps the sum to 1..50: the table level for the character level,
        /// the matching Added field, and the scissors modifier. A positive scissors value lowers
        /// Agility and raises Attack by that amount; zero or less changes nothing. Example: table
        /// 10, AddedAttack 2, scissors 3 gives Attack 15, and Agility with table 10 and no bonus
        /// gives 7.
        /// </summary>
        public int GetStatLevel(PlayerAttributeEnum _stat, int _player)
        {
             int statModifier =0;
            int scissorsModifier = 0;

            // Needs PlayerEquipEffectManager.Instance to exist whenever any stat level is read.
            scissorsModifier = PlayerEquipEffectManager.Instance.ScissorsEffect((PlayerCharacters)_player);


            if (scissorsModifier > 0)
            {
                if (_stat ==PlayerAttributeEnum.Agility)
                {
                    statModifier = statModifier - scissorsModifier;
                }
                else if (_stat ==PlayerAttributeEnum.Attack)
                {
                    statModifier = statModifier + scissorsModifier;
                }
            }

            // The field is found by the name "Added" plus the enum member's name. If a stat has no
            // such field, GetField returns null and the call throws.
            return Mathf.Clamp(AttributeData.GetPlayerLevelStatLevel(_stat, Players[_player].Level) + (int)Players[_player].GetType().GetField("Added" + _stat).GetValue(Players[_player]) + statModifier, 1, 50);
        }

        /// <summary>
        /// Table value only, with no Added points, no scissors modifier and no clamp.
        /// </summary>
        public int GetPlayerLevelStatLevel(PlayerAttributeEnum _stat, PlayerCharacters _player)
        {
            return AttributeData.GetPlayerLevelStatLevel(_stat, Players[((int)_player)].Level);
        }

        public int GetInventorySlots(PlayerCharacters _player)
        {
            return AttributeData.GetInventorySlots(Players[((int)_player)].Level);
        }

        /// <summary>
        /// Reads the property named "Max" + stat + "Level" by reflection; for example, Stamina
        /// reads MaxStaminaLevel, which defaults to 39.
        /// </summary>
        public int GetMaxStatLevel(PlayerAttributeEnum _stat, PlayerCharacters _player)
        {
            return (int)Players[(int)_player].GetType().GetProperty("Max" + _stat.ToString() + "Level").GetValue(Players[(int)_player], null);
        }

        #endregion

        /// <summary>
        /// Sets the level directly, leaving XP alone and showing no level-up indicator. It
        /// refreshes slots and moves, calls OnLevelUp on whichever of PlayerOne or PlayerTwo plays
        /// this character, raises the event and saves.
        /// </summary>
        public void SetLevel(PlayerCharacters _player, int _level)
        {
            Players[((int)_player)].Level = _level;
            PlayerGlobalInventory.instance.SetUseableSlotCount(_player);
            PlayerGlobalInventory.instance.UnlockLevelMoves(_player, Players[((int)_player)].Level);

            if(_player == PlayerManager.Instance.PlayerOne.ClassNameToPlayerCharacter)
            {
                PlayerManager.Instance.PlayerOne.OnLevelUp();
            }
            else if (_player == PlayerManager.Instance.PlayerTwo.ClassNameToPlayerCharacter)
            {
                PlayerManager.Instance.PlayerTwo.OnLevelUp();
            }


            if(OnLevelChange != null)
            {
                OnLevelChange(_player, _level);
            }
            PersistentData.Instance.SaveAll();
        }


        /// <summary>
        /// Level 30 is the cap, and calling this at the cap does nothing.
        /// </summary>
        public void LevelUp(PlayerCharacters _player)
        {
            if (Players[((int)_player)].Level == 30)
            {
                return;
            }
            // Requires a TutorialTrigger on the same GameObject and shows its tutorial 0 on every
            // level-up.
            GetComponent<TutorialTrigger>().ShowTutorial(0);

            // Records how much each stat's table level rises between the current and next level,
            // measured before Level changes. Only stats that change are added. Example: Stamina
            // table 4 at level 7 and 5 at level 8 gives {Stamina: 1}.
            Dictionary<PlayerAttributeEnum, int> _increases = new Dictionary<PlayerAttributeEnum, int>();
            PlayerAttributeEnum tempStat = PlayerAttributeEnum.Stamina;

            // Casts 0..5 to PlayerAttributeEnum, so the first six members are taken as the six
            // stats.
            for(int i = 0; i <6; i++)
            {
                tempStat = (PlayerAttributeEnum)i;
                int current = AttributeData.GetPlayerLevelStatLevel(tempStat, Players[((int)_player)].Level);
                int next = AttributeData.GetPlayerLevelStatLevel(tempStat, Players[((int)_player)].Level +1);
                
                if(current != next)
                {
                    _increases.Add(tempStat, next - current);
                }
            }

            Players[((int)_player)].Level += 1;
            Players[((int)_player)].CurrentXPAmount= 0;

            // Reaching the cap completes the PowerUp achievement.
            if (Players[((int)_player)].Level == 30)
            {
                AchievementTracker.Instance.SetAchievementPercentComplete(AchievementTracker.AchievementList.PowerUp, 1);
            }

            // Becomes 0 if PlayerOne plays this character, 1 if PlayerTwo does, and stays -1 if
            // neither is on the field.
            int playerIndex = -1;

            if (PlayerManager.Instance.PlayerOne != null && PlayerManager.Instance.PlayerOne.ClassNameToPlayerCharacter == _player)
            {
                playerIndex = 0;
            }
            else if (PlayerManager.Instance.PlayerTwo != null && PlayerManager.Instance.PlayerTwo.ClassNameToPlayerCharacter == _player)
            {
                playerIndex = 1;
            }

            // Character not on the field: it persists the level, refreshes slots and moves, raises
            // the event and saves, skipping the indicator and instructions.
            if (playerIndex == -1)
            {
                PersistentData.Instance.Level.Set(_player.ToString(), Instance.Players[((int)_player)].Level);
                PlayerGlobalInventory.instance.SetUseableSlotCount(_player);
                PlayerGlobalInventory.instance.UnlockLevelMoves(_player, Players[((int)_player)].Level);

                if (OnLevelChange != null)
                {
                    OnLevelChange(_player, Players[((int)_player)].Level);
                }
                PersistentData.Instance.SaveAll();
                return;
            }

            PersistentData.Instance.Level.Set(_player.ToString(), Instance.Players[((int)_player)].Level);
            // The indicator gets the new level, the per-stat increases and whether it is player
            // one.
            UI_LevelUpManager.Instance.ShowLevelUpIndicator(Players[((int)_player)].Level, _increases, playerIndex == 0);

            PlayerGlobalInventory.instance.SetUseableSlotCount(_player);


            List<Data_MovesItem > _Unlocked = PlayerGlobalInventory.instance.UnlockLevelMoves(_player, Players[((int)_player)].Level);

            if ((PlayerManager.Instance.Players.Length >= playerIndex ) && PlayerManager.Instance.Players[playerIndex] != null)
            {
                PlayerManager.Instance.Players[playerIndex].OnLevelUp();

                // Reaching levels 5, 8 or 12 shows a notice that something is available in the
                // dojo.
                switch (Players[((int)_player)].Level)
                {
                    case 5:
                    case 8:
                    case 12:
                        UI_CombatInstructionManager.Instance.ShowAvailableInDojo(playerIndex);
                        break;
                }

                // One combat instruction per move that UnlockLevelMoves returned for the new
                // level.
                for(int i =0; i < _Unlocked.Count; i++)
                {
                    UI_CombatInstructionManager.Instance.ShowCombatInstruction(playerIndex, _Unlocked[i]);
                }
            }


            if (OnLevelChange != null)
            {
                OnLevelChange(_player, Players[((int)_player)].Level);
            }
            PersistentData.Instance.SaveAll();
        }

        /// <summary>
        /// Goes negative once current XP passes the requirement; GainXP uses that to find the
        /// carry-over.
        /// </summary>
        public int XPLeftToLevel(PlayerCharacters _player)
        {
            return RequiredXPToLevel(_player) - Players[((int)_player)].CurrentXPAmount;
        }

        /// <summary>
        /// Requirement for the character's current level, taken from the AttributeData table.
        /// </summary>
        public int RequiredXPToLevel(PlayerCharacters _player)
        {
            return AttributeData.GetXPRequired(Players[((int)_player)].Level);
        }

        /// <summary>
        /// _recordTotal is true for real gains and false for the recursive carry-over, so
        /// TotalXPEarned counts each point only once. Zero or negative amounts are ignored.
        /// </summary>
        public void GainXP(PlayerCharacters _player, int _exp, bool _recordTotal = true)
        {
            if (_exp <= 0)
            {
                return;
            }
     

            if (_recordTotal)
            {
                Players[((int)_player)].TotalXPEarned += _exp;
            }

            // At the cap, the total is still recorded above, but current XP is set to 999999999
            // and no level-up is tried.
            if (Players[((int)_player)].Level == 30)
            {
                Players[((int)_player)].CurrentXPAmount = 999999999;
                return;
            }

            Players[((int)_player)].CurrentXPAmount += _exp;
            // XPLeft is computed after adding, so it is zero or negative exactly when the
            // requirement is met.
            int XPLeft = XPLeftToLevel(_player);
            int XPReq = RequiredXPToLevel(_player);




            // Example: requirement 100, current 80, gain 50 gives current 130 and XPLeft -30. It
            // levels up and then re-applies 30 XP at the new level, which may level again.
            if (Players[((int)_player)].CurrentXPAmount>=XPReq )
            {
                Players[((int)_player)].CurrentXPAmount = 0;
                LevelUp(_player);
                // At exactly the requirement XPLeft is 0, so nothing is carried over.
                int overLap = Mathf.Abs(XPLeft);
                if (overLap > 0) GainXP(_player, overLap, _recordTotal: false);
            }
        }

        /// <summary>
        /// Gives XP to characters 0 through _count - 1 and records it in their totals, so _count
        /// must not exceed Players.Length.
        /// </summary>
        public void GainXPAllternate(int _exp, int _count)
        {

            for (int i = 0; i < _count; i++)
            {
                GainXP((PlayerCharacters)i, _exp, true);
            }

        }

        public void GainXPAll(int _exp)
        {
            // All four characters gain once the game has been beaten at least once; otherwise only
            // the first two do.
            int _count = (EventManager.instance.GetHasBeatenGameTimes() > 0) ? 4 : 2;

            for (int i = 0; i < _count; i++)
            {
                GainXP((PlayerCharacters)i, _exp);
            }

        }

        /// <summary>
        /// An effect already present is not stacked: its timer is reset to the new duration. For
        /// example, 5 seconds left plus a new 20-second add gives 20, not 25.
        /// </summary>
        public void AddUseableSpecialEffect(PlayerCharacters player, UseableSpecialEffect effect, float duration)
        {
            int index = Players[(int)player].SpecialEffects.FindIndex(o => o.effect == effect); // does the special effect already exist

            if (index > -1)
            {
                Players[(int)player].SpecialEffects[index].timer = duration;
                return;
            }

            Players[(int)player].SpecialEffects.Add(new UseableSpecialEffectHandle(effect, duration));

            switch (effect)
            {
                case UseableSpecialEffect.MaxAG20Seconds:
                    break;
                case UseableSpecialEffect.SlowBy10Levels30Seconds:
                    break;
            }

        }

        /// <summary>
        /// Walks the list backwards so RemoveAt does not skip entries, and removes every handle for
        /// this effect. After each removal, every non-null player object re-reads its attributes.
        /// </summary>
        public void RemoveUseableSpecialEffect(PlayerCharacters player, UseableSpecialEffect effect)
        {
            for (int i = Players[(int)player].SpecialEffects.Count - 1; i >= 0; i--)
            {
                if (Players[(int)player].SpecialEffects[i].effect != effect)
                    continue;

                switch (effect)
                {
                    case UseableSpecialEffect.MaxAG20Seconds:

                        break;
                    case UseableSpecialEffect.SlowBy10Levels30Seconds:

                        break;
                }

                Players[(int)player].SpecialEffects.RemoveAt(i);

                for (int j = 0; j < PlayerManager.Instance.Players.Length; j++)
                {
                    if (PlayerManager.Instance.Players[j] != null)
                        PlayerManager.Instance.Players[j].UpdateFromAttributes();
                }
            }
        }

        /// <summary>
        /// Overwrites this character's progress and bonus points with the values stored in
        /// PersistentData under the character's index. Active effects are left as they are.
        /// </summary>
        public void InitPlayerCharacter(int PlayerID, PlayerCharacters _character)
        {
            int p = (int)_character;

            // A stored level below 1 becomes 1.
            Players[((int)_character)].Level = Mathf.Max(PersistentData.Instance.Level.Get(p), 1);
            Players[((int)_character)].CurrentXPAmount = PersistentData.Instance.Experience.Get(p);
            Players[((int)_character)].TotalXPEarned = PersistentData.Instance.TotalExperience.Get(p);

            Players[((int)_character)].AddedStamina = PersistentData.Instance.AddedStamina.Get(p);
            Players[((int)_character)].AddedSpecial = PersistentData.Instance.AddedSpecial.Get(p);
            Players[((int)_character)].AddedAgility = PersistentData.Instance.AddedAgility.Get(p);
            Players[((int)_character)].AddedWeapons = PersistentData.Instance.AddedWeapons.Get(p);
            Players[((int)_character)].AddedAttack = PersistentData.Instance.AddedAttack.Get(p);
            Players[((int)_character)].AddedLuck = PersistentData.Instance.AddedLuck.Get(p);
        }

        #region Save and Load Info

        /// <summary>
        /// Writes each character's progress, bonus points and money, keyed by the character's enum
        /// name. Money comes from PlayerGlobalInventory at the same index. It does not call SaveAll
        /// itself.
        /// </summary>
        public void SaveAllStats()
        {
            for (int _player = 0; _player < Players.Length; _player++)
            {
                PersistentData.Instance.Level.Set(((PlayerCharacters)_player).ToString(), Instance.Players[(int)_player].Level);
                PersistentData.Instance.Experience.Set(((PlayerCharacters)_player).ToString(), Instance.Players[(int)_player].CurrentXPAmount);
                PersistentData.Instance.TotalExperience.Set(((PlayerCharacters)_player).ToString(), Instance.Players[(int)_player].TotalXPEarned);

                PersistentData.Instance.Money.Set(((PlayerCharacters)_player).ToString(), PlayerGlobalInventory.instance.PlayerInventories[(int)_player].Money);

                // Attributes
                PersistentData.Instance.AddedStamina.Set(((PlayerCharacters)_player).ToString(), Instance.Players[(int)_player].AddedStamina);
                PersistentData.Instance.AddedSpecial.Set(((PlayerCharacters)_player).ToString(), Instance.Players[(int)_player].AddedSpecial);
                PersistentData.Instance.AddedAgility.Set(((PlayerCharacters)_player).ToString(), Instance.Players[(int)_player].AddedAgility);
                PersistentData.Instance.AddedWeapons.Set(((PlayerCharacters)_player).ToString(), Instance.Players[(int)_player].AddedWeapons);
                PersistentData.Instance.AddedAttack.Set(((PlayerCharacters)_player).ToString(), Instance.Players[(int)_player].AddedAttack);
                PersistentData.Instance.AddedLuck.Set(((PlayerCharacters)_player).ToString(), Instance.Players[(int)_player].AddedLuck);
            }
        }

        #region My Scripts

        /// <summary>
        /// Keeps this object across scene loads and resets every character to level 1, unlocking
        /// level-1 moves. Saved levels are applied only by InitPlayerCharacter.
        /// PlayerGlobalInventory.instance must already exist here.
        /// </summary>
        protected void OnEnable()
        {
            DontDestroyOnLoad(this.gameObject);
            for (int i = 0; i < Players.Length; i++)
            {
                Players[i].Level = 1;
                PlayerGlobalInventory.instance.UnlockLevelMoves((PlayerCharacters)i, Players[i].Level);
            }

            Instance = this;
        }

        /// <summary>
        /// Iterates effects backwards because an expired effect is removed during the loop, and
        /// that removal clears every handle with the same effect.
        /// </summary>
        private void Update()
        {
            for (int p = 0; p < Players.Length; p++)
            {
                PlayerAttributes.Attributes _player = Players[p];

                // update special effects
                for (int i = _player.SpecialEffects.Count - 1; i >= 0; i--)
                {
                    // The handle is a class, so lowering its timer changes the entry stored in the
                    // list.
                    UseableSpecialEffectHandle _effectHandle = Players[p].SpecialEffects[i];
                    _effectHandle.timer -= Time.deltaTime;

                    if (_effectHandle.timer <= 0)
                    {
                        RemoveUseableSpecialEffect((PlayerCharacters)p, _player.SpecialEffects[i].effect); // remove the effect
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// One character's progress record. The Max fields are serialized with defaults and exposed
        /// read-only; GetMaxStatLevel finds them by property name.
        /// </summary>
        [System.Serializable]
        public class Attributes
        {
            [SerializeField] private int _maxStaminaLevel = 39;
            [SerializeField] private int _maxSpecialLevel = 25;
            [SerializeField] private int _maxAgilityLevel = 20;
            [SerializeField] private int _maxWeaponsLevel = 20;
            [SerializeField] private int _maxAttackLevel = 25;
            [SerializeField] private int _maxLuckLevel = 15;
            [SerializeField] private int _maxInventorySlots = 8;

            public int MaxStaminaLevel { get { return _maxStaminaLevel; } }
            public int MaxSpecialLevel { get { return _maxSpecialLevel; } }
            public int MaxAgilityLevel { get { return _maxAgilityLevel; } }
            public int MaxWeaponsLevel { get { return _maxWeaponsLevel; } }
            public int MaxAttackLevel { get { return _maxAttackLevel; } }
            public int MaxLuckLevel { get { return _maxLuckLevel; } }
            public int MaxInventorySlots { get { return _maxInventorySlots; } }

           

            /// <summary>
            /// Bonus levels added on top of the table level. GetStatLevel and AddAttributes reach
            /// these by the name "Added" plus the stat's enum name, so the names must keep that
            /// pattern.
            /// </summary>
            public int AddedStamina;
            public int AddedSpecial;
            public int AddedAgility;
            public int AddedWeapons;
            public int AddedAttack;
            public int AddedLuck;



            public int CurrentXPAmount;
            public int TotalXPEarned;

            /// <summary>
            /// LevelUp does not raise it beyond 30.
            /// </summary>
            public int Level = 1;

            public Data_EquipItem[] Equips = new Data_EquipItem[2];

            public List<UseableSpecialEffectHandle> SpecialEffects = new List<UseableSpecialEffectHandle>();

            /// <summary>
            /// Resets level, XP, bonus points and active effects, leaving the Max values and Equips
            /// unchanged.
            /// </summary>
            public void Clear()
            {
                Level = 1;
                AddedStamina = 0;
                AddedSpecial = 0;
                AddedAgility = 0;
                AddedWeapons = 0;
                AddedAttack = 0;
                AddedLuck = 0;
                CurrentXPAmount = 0;
                TotalXPEarned= 0;
                SpecialEffects.Clear();
            }

            /// <summary>
            /// For each of the six stats, reads the item's property "Stat_" plus the abbreviated
            /// name and adds it to the matching Added field. Index i is cast to both enums, so each
            /// abbreviation pairs with the stat at the same position. Example: Stat value 2 and
            /// AddedAttack 3 gives 5.
            /// </summary>
            public void AddAttributes(Data_InventoryItem _item)
            {
                for (int i = 0; i < 6; i++)
                {
                    string _n = "Added" + (PlayerAttributeEnum)i;

                    int _newVal = (int)_item.GetType().GetProperty("Stat_" + ((PlayerAttributeEnumAbrev)i)).GetValue(_item, null);
                    int _oldVal = (int)this.GetType().GetField(_n).GetValue(this);
                    this.GetType().GetField(_n).SetValue(this, _oldVal + _newVal);
                }
            }
        }
        #endregion
    }
}
