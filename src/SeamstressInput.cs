/*
 * Holds the inherited Special input true for a set time after a special attack is fired.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;

public class SeamstressInput : CombatInput
{
    //----------------------------------------------------------------
    public float m_HoldOnSpecial = 3.0f;

    //----------------------------------------------------------------------------------------
    public void FireSpecialAttack()
    {
        StartCoroutine(CoFireSpecialAttack());
    }

    //----------------------------------------------------------------------------------------
    private IEnumerator CoFireSpecialAttack()
    {
        // Each call runs its own coroutine, so an earlier one can clear Special before a later
        // hold ends.
        Special = true;
        yield return new WaitForSeconds(m_HoldOnSpecial);
        Special = false;
    }
}
