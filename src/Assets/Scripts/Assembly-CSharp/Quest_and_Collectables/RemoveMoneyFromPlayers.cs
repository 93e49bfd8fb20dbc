/*
 * Takes _amountToRemove from each player character slot 0 to 3 in the global inventory.
 */
using UnityEngine;

public class RemoveMoneyFromPlayers : MonoBehaviour
{
    [SerializeField] float _amountToRemove = 10.0f;

    public void RemoveMoney()
    {
        for (int i = 0; i < 4; i++)
        {
            PlayerGlobalInventory.instance.TakeMonies((PlayerCharacters)i, _amountToRemove);
        }
    }

}
