/*
 * Builds one player's list of acquired moves and keeps a vertical scrollbar following the
 * highlighted entry. Reset fetches the character's move inventory, loads acquired moves and calls
 * SpawnMoves, which destroys the old entries and creates one display per acquired move, each
 * linked to the entry above it. OnPlayerMoved turns the new selection's position into a scrollbar
 * target, and Update eases the scrollbar toward it. The _firstSpawn flag decides whether moves
 * that were locked get the unlock graphic on later rebuilds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FMODUnity;
using NaughtyAttributes;

public class UI_PhoneScreen_Moves : UI_MenuScreen_Phone
{
    [BoxGroup("Moves References")]
    [SerializeField]
    private Transform _contentParent = null;
    [BoxGroup("Moves References")]
    [SerializeField]
    private UI_MovesItemDisplay _movesItemPrefab = null;
    [BoxGroup("Moves References")]
    [SerializeField]
    private Scrollbar _scrollbar = null;
    [BoxGroup("Moves References")]
    [SerializeField]
    private float _scrollbarLerpTime = 0f;

    private PlayerInventory _movesInventory = null;

    private float _scrollbarLerpEval = 0f;
    private float _scrollbarTargetValue = 0f;
    private float _scrollbarStartValue = 0f;

    private List<UI_MovesItemDisplay> spawnedMoves = new List<UI_MovesItemDisplay>();

    private bool _firstSpawn = true;

    /// <summary>
    /// Unlocks the first inventory entry that is the same object as the given move, comparing by
    /// reference and stopping at that match.
    /// </summary>
    public void UnlockMove(Data_Item _move)
    {
        for (int ii = 0; ii < _movesInventory.Items.Count; ++ii)
        {
            if(_movesInventory.Items[ii] == (_move as Data_MovesItem))
            {
                (_movesInventory.Items[ii] as Data_MovesItem).UnlockItem();
                break;
            }
        }
    }

    public override void Reset()
    {
        base.Reset();

        // The inventory must be fetched before SpawnMoves reads it; the player's character value,
        // cast to int, indexes the per-character inventories.
        _movesInventory = PlayerGlobalInventory.instance.PlayerInventories[(int)PlayerManager.Instance.Players[_playerID].ClassNameToPlayerCharacter].MoveInventory;
        PlayerGlobalInventory.instance.LoadAcquiredMoves(PlayerManager.Instance.Players[_playerID].ClassNameToPlayerCharacter);
        SpawnMoves();

        ReassignStartSelectable();

        // Target and current value both start at 1, the top of the list, so Update has nothing to
        // animate until the player moves.
        _scrollbarTargetValue = 1f;
        _scrollbar.value = 1f;
        _scrollbarStartValue = _scrollbar.value;
        _scrollbarLerpEval = 0f;
    }

    protected void SpawnMoves()
    {
        // Old entries are destroyed before rebuilding so repeated Resets do not stack duplicate
        // displays.
        for (int ii = 0; ii < _selectables.Count; ++ii)
        {
            Destroy(_selectables[ii].gameObject);
        }

        _selectables.Clear();

        List<UI_MovesItemDisplay> tempList = new List<UI_MovesItemDisplay>();
        List<Data_Item> lItems = new List<Data_Item>();
        List<int> _newlyUnlockedIndices = new List<int>();

        if (_movesInventory.Items[0] == null)
        {
            print(PlayerManager.Instance.Players[_playerID].ClassNameToPlayerCharacter);
            _movesInventory = PlayerGlobalInventory.instance.PlayerInventories[(int)PlayerManager.Instance.Players[_playerID].ClassNameToPlayerCharacter].MoveInventory;
        }
        PlayerGlobalInventory.instance.UnlockLevelMoves(PlayerManager.Instance.Players[_playerID].ClassNameToPlayerCharacter, 1);

        for (int ii = 0; ii < _movesInventory.Items.Count; ++ii)
        {
            Data_MovesItem moveItem = _movesInventory.Items[ii] as Data_MovesItem;
            if (moveItem.Acquired)
            {
                lItems.Add(moveItem);
                if (_firstSpawn == false)
                {
                    if (moveItem.PreviouslyLocked)
                    {
                        // The index recorded is the position in lItems, not in the inventory,
                        // because that is the display index CheckShowUnlock is later asked about.
                        _newlyUnlockedIndices.Add(lItems.Count - 1);
                        moveItem.FullDisplayUnlock();
                    }
                }
                else
                {
                    moveItem.FullDisplayUnlock();
                }
            }
        }

        for (int ii = 0; ii < lItems.Count; ++ii)
        {
            Data_MovesItem moveItem = lItems[ii] as Data_MovesItem;
            tempList.Add(Instantiate(_movesItemPrefab, _contentParent));
            // Each entry takes the previous entry's selectable as its up neighbour; the first gets
            // null.
            UI_InputSelectable upSelectable = ii == 0 ? null : tempList[ii - 1].InputSelectable;
            tempList[ii].GenerateInputDisplay(moveItem.DisplayInfo.MoveIcons, moveItem.Inputs);
            tempList[ii].Init(moveItem.ItemName, moveItem.MoveType, moveItem.GetBackgroundSprite(moveItem.MoveType),
                moveItem.DisplayInfo.MaterialSelected, moveItem.DisplayInfo.MaterialUnselected, upSelectable);
            tempList[ii].SetDisplayMaterial(ii == 0);
            tempList[ii].ToggleUnlockGraphic(CheckShowUnlock(_newlyUnlockedIndices, ii));
            _selectables.Add(tempList[ii].InputSelectable);
        }

        // At least one move must be acquired by now, since the first display becomes the start
        // selectable.
        _startSelectable = tempList[0].InputSelectable;

        _firstSpawn = false;
    }

    /// <summary>
    /// Linear search: with indices {2, 5}, an _i of 5 returns true.
    /// </summary>
    protected bool CheckShowUnlock(List<int> _check, int _i)
    {
        for (int ii = 0; ii < _check.Count; ++ii)
        {
            if(_check[ii] == _i)
            {
                return true;
            }
        }

        return false;
    }

    protected override void OnPlayerMoved(int _player, Vector2 _dir, ref UI_InputSelectable _selectable, ref bool _makeSound, ref bool _internalMove)
    {
        if (UI_TutorialSlideIn.Instance.Open)
        {
            _makeSound = false;
            _internalMove = false;
            return;
        }
        base.OnPlayerMoved(_player, _dir, ref _selectable, ref _makeSound, ref _internalMove);

        float _scrollbarValue = 0f;

        // Target is measured from the bottom: with 5 entries, index 0 gives 5/5 = 1 (top), index 2
        // gives 3/5 = 0.6, and index 4 gives 1/5, which the check below snaps to 0 so the last
        // entry reaches the bottom.
        for (int ii = 0; ii < _selectables.Count; ++ii)
        {
            if(_selectable == _selectables[ii])
            {
                _scrollbarValue = _selectables.Count - ii;
                break;
            }
        }

        _scrollbarTargetValue = _scrollbarValue / _selectables.Count;

        if(Mathf.Approximately(_scrollbarTargetValue, 1f / _selectables.Count))
        {
            _scrollbarTargetValue = 0f;
        }

        // Restarting from the current value keeps the motion smooth when a new move interrupts a
        // running one.
        _scrollbarStartValue = _scrollbar.value;
        _scrollbarLerpEval = 0f;

        _makeSound = true;
    }

    protected void Update()
    {
        // Unscaled time lets the scrollbar move while Time.timeScale is 0; capping the evaluation
        // at _scrollbarLerpTime stops percentage at 1 so the value lands exactly on the target.
        if(_scrollbar.value != _scrollbarTargetValue)
        {
            _scrollbarLerpEval = Mathf.Min(_scrollbarLerpEval + Time.unscaledDeltaTime, _scrollbarLerpTime);
            float percentage = _scrollbarLerpEval / _scrollbarLerpTime;

            _scrollbar.value = Mathf.Lerp(_scrollbarStartValue, _scrollbarTargetValue, percentage);
        }
    }
}
