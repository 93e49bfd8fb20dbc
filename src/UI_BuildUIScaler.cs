/*
 * Holds Xbox and PS4 scale vectors set in the Inspector and calls ApplyScale once from Awake.
 */
using UnityEngine;

public class UI_BuildUIScaler : MonoBehaviour
{
    public Vector3 XboxScale;

    public Vector3 PS4Scale;

    private void Awake()
    {
        ApplyScale();
    }

    public void ApplyScale()
    {
    }
}
