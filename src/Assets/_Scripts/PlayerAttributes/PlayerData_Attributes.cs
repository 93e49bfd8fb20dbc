/*
 * A ScriptableObject holding a table of per-level player stats. Each stat is read by reflection,
 * with field names built from the enum name plus "Level" or "Value"; a Stamina member, for
 * example, maps to StaminaLevel and StaminaValue, so enum names must match those prefixes. Rows
 * are indexed by player level minus one. If a field is missing, GetField returns null and the read
 * throws.
 */
using System;
using UnityEngine;

namespace VALLARIA
{
    [CreateAssetMenu(fileName = "PlayerDataAttributes", menuName = "Assets/PlayerDataAttributes", order = 1)]
    public class PlayerData_Attributes : ScriptableObject
    {
        [System.Serializable]
        public class LoadedPlayerAttributes
        {
            public LoadedPlayerAttribute[] Stats;

            public void Clear()
            {
                Stats = new LoadedPlayerAttribute[0];
            }
        }

        [System.Serializable]
        public class LoadedPlayerAttribute
        {
            public string LevelName;
            public int Level;

            public int StaminaLevel;
            public int StaminaValue;

            public int SpecialLevel;
            public int SpecialValue;

            public int AgilityLevel;
            public float AgilityValue;

            public int WeaponsLevel;
            public float WeaponsValue;

            public int AttackLevel;
            public float AttackValue;

            public int LuckLevel;
            public float LuckValue;

            public int InventorySlots;
            public int XPRequired;
        }

        #region Serialized Variables

        [SerializeField] private LoadedPlayerAttributes _playerAttributes;
        [SerializeField] private string _playerAttributesDataPath;
        [SerializeField] private string _playerAttributesSavePath = "Assets/Resources/PlayerData/";


        #endregion


        #region Getters

        public LoadedPlayerAttributes PlayerAttributes { get { return _playerAttributes; } }

        #endregion

        public object GetStatValue(PlayerAttributeEnum _stat, int _valueLevel)
        {
            // An empty Stats array throws at the next line, for example after Clear.
            string field = _stat + "Level";
            LoadedPlayerAttribute _value = _playerAttributes.Stats[0];

            // This finds the first row whose level field equals _valueLevel. With no match, the
            // loop leaves _value on the last row, so that row's value is returned. For example,
            // asking for Attack at level 3 returns AttackValue from the first row whose
            // AttackLevel is 3.
            for (int i = 0; i < _playerAttributes.Stats.Length; i++)
            {
                _value = _playerAttributes.Stats[i];
                if ((int)_value.GetType().GetField(field).GetValue(_value) == _valueLevel)
                    break;
            }

            field = _stat + "Value";

            // The value comes back boxed as an int or a float depending on the field's type.
            // Callers must unbox it to the matching type.
            if (_value.GetType().GetField(field).GetValue(_value) is int)
                return (int)_value.GetType().GetField(field).GetValue(_value);
            else if (_value.GetType().GetField(field).GetValue(_value) is float)
                return (float)_value.GetType().GetField(field).GetValue(_value);

            return -1;
          
        }

        public int GetPlayerLevelStatLevel(PlayerAttributeEnum _stat, int _playerLevel)
        {
            string field = _stat + "Level";
            // Level 1 reads row 0. Level 0 or below, or a level beyond the table length, throws.
            LoadedPlayerAttribute _value = _playerAttributes.Stats[(_playerLevel - 1)]; // - 1 is for array starting at 0

            return (int)_value.GetType().GetField(field).GetValue(_value);
        }

        public int GetInventorySlots(int _playerLevel)
        {
            // The clamp maps levels below 1 onto row 0, but an index inside 0 to 50 can still
            // exceed a shorter table and throw.
            return _playerAttributes.Stats[Mathf.Clamp( (_playerLevel - 1), 0, 50)].InventorySlots;
        }

        public int GetXPRequired(int _playerLevel)
        {
            // Unlike GetInventorySlots this read is not clamped, so an out-of-range level throws.
            return _playerAttributes.Stats[(_playerLevel -1)].XPRequired;
        }
    }
}
