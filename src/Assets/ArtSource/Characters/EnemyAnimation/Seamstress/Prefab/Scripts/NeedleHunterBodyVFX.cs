/*
 * Turns the assigned body object on at every enable and lets callers toggle it, calling SetActive
 * only when the state differs.
 */
using UnityEngine;

public class NeedleHunterBodyVFX : MonoBehaviour
{

    [SerializeField]
    private GameObject mGameObject_Body;

    private void OnEnable()
    {
        SetBodyActive(true);
    }

    public void SetBodyActive(bool bEnable)
    {

        if (mGameObject_Body.activeSelf != bEnable)
        {
            mGameObject_Body.SetActive(bEnable);
        }
    }

}
