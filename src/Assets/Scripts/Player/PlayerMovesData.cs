/*
 * An asset that keeps per-character move lists in step with a moves database. The
 * UpdateMoveDescriptionValues inspector button first adds an entry for each database item whose
 * name is missing from its owning character's list. It then copies damage, stun and special cost
 * from the matching database item onto every MoveDescription. Entries added in the first step have
 * null MoveDescriptions, so the copy step skips them until descriptions are assigned. Entries
 * whose name has no matching Data_MovesItem are left untouched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

[CreateAssetMenu(fileName = "PlayerMovesData", menuName = "Assets/PlayerMovesData", order = 1)]
public class PlayerMovesData : ScriptableObject
{
    [System.Serializable]
    public class MoveNameToMoveDescription
    {
        public string MoveName;
        public MoveDescription[] MoveDescriptions;

        public MoveNameToMoveDescription(string moveName)
        {
            MoveName = moveName;
        }
    }

    [System.Serializable]
    public class CharacterContainer
    {
        public string CharacterName;
        public List<MoveNameToMoveDescription> MovesList = new List<MoveNameToMoveDescription>();
    }

    [SerializeField] private Data_InventoryDatabase _movesDatabase;
    [BoxGroup("")]
    public CharacterContainer[] Characters;

    [Button]
    public void UpdateMoveDescriptionValues()
    {
        AddMissingEntries();
        ModifyAllMoveDescriptions();
    }

    private void AddMissingEntries()
    {
        foreach(var item in _movesDatabase.ItemList)
        {
            Data_MovesItem castedItem = item as Data_MovesItem;
            // Every database item must be a Data_MovesItem, because a failed cast gives null and
            // BelongsTo then throws; BelongsTo must also be a valid index into Characters.
            var result = FindEntry(Characters[(int)castedItem.BelongsTo], castedItem.name);
            if(result == null)
            {
                Characters[(int)castedItem.BelongsTo].MovesList.Add(new MoveNameToMoveDescription(castedItem.name));
            }
        }        
    }

    private void ModifyAllMoveDescriptions()
    {
        foreach(var character in Characters)
        {
            ModifyCharacterMoveDescriptions(character);
        }
    }

    private void ModifyCharacterMoveDescriptions(CharacterContainer character)
    {
        foreach (var entry in character.MovesList)
        {
            var moveItem = _movesDatabase.GetItem(entry.MoveName) as Data_MovesItem;
            // Skipping null entries here keeps newly added, still-empty entries from throwing
            // during the copy.
            if (moveItem == null || entry.MoveDescriptions == null) continue;            
            foreach (var moveDescription in entry.MoveDescriptions)
            {
                // This overwrites the values on each MoveDescription in the array, and all of them
                // get the same damage, stun and cost from the one item.
                moveDescription.DamageInfo.DamageAmount = moveItem.Damage;
                moveDescription.DamageInfo.StunAmount = moveItem.Stun;
                moveDescription.SpecialCost = moveItem.SPCost;
            }            
        }        
    }

    private MoveNameToMoveDescription FindEntry(CharacterContainer character, string moveName)
    {
        foreach(var entry in character.MovesList)
        {
            // Exact, case-sensitive name match; the first match wins.
            if(entry.MoveName == moveName)
            {
                return entry;
            }
        }
        return null;
    }
}
