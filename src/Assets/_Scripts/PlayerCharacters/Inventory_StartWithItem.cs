/*
 * Gives each of two player characters a starting equip item by waiting a quarter second in a
 * coroutine, then adding it to the shared global inventory.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Inventory_StartWithItem : MonoBehaviour
{
    [SerializeField]
    private Data_EquipItem _kyokoEquip;
    [SerializeField]
    private Data_EquipItem _misakoEquip;

    public void Awake()
    {
        this.StartCoroutine(this.CoGiveItemDelayed());
    }
    IEnumerator CoGiveItemDelayed()
    {
        yield return new WaitForSeconds(0.25f);

        for (int i = 0; i < 2; i++)
        {
            // Index 0 receives the misako item and index 1 the kyoko item, matched by casting i to
            // PlayerCharacters.
            var _item = i == 0 ? this._misakoEquip : this._kyokoEquip;
            PlayerGlobalInventory.instance.AddItem((PlayerCharacters)i, _item);
        }
    }
}
