/*
 * Destroys its GameObject a quarter second after this component is disabled.
 */
using UnityEngine;

public class Helper_DestroyOnDisable : MonoBehaviour
{
    //----------------------------------------------------------------------------------------
    private void OnDisable()
    {
        Destroy(gameObject, 0.25f);
    }
}
