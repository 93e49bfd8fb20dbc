/*
 * Marker component: the static Cleanup finds every active DeleteOnMainMenu in the loaded scenes
 * and destroys each one's whole GameObject.
 */
using UnityEngine;

public class DeleteOnMainMenu : MonoBehaviour
{
    //-------------------------------------------------------------------------
    public static void Cleanup()
    {
        DeleteOnMainMenu[] array = FindObjectsOfType<DeleteOnMainMenu>();
        for (int i = 0; i < array.Length; ++i)
        {
            Destroy(array[i].gameObject);
        }
    }
}
