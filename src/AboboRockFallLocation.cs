/*
 * Holds a drop target's side-grab flags and a runtime drop flag that can be reset to its inspector
 * start value.
 */
using UnityEngine;

public class AboboRockFallLocation : MonoBehaviour
{
    public Transform myTransform;

    [SerializeField]
    private bool mCanBeDropOn_Start = true;

    [SerializeField]
    private bool mAboboGrab_Left = true;

    [SerializeField]
    private bool mAboboGrab_Right = true;

    [HideInInspector]
    public bool mCanBeDropOn = true;

    public bool CanBeGrabFromLeft()
    {
        return mAboboGrab_Left;
    }

    public bool CanBeGrabFromRight()
    {
        return mAboboGrab_Right;
    }

    void Awake()
    {
        myTransform = transform;
    }

    /// <summary>
    /// Copies the inspector start value into the runtime flag, so a spot changed during play can be
    /// restored.
    /// </summary>
    public void SetCanBeDropOnStart()
    {
        mCanBeDropOn = mCanBeDropOn_Start;
    }
}
