/*
 * Each helper sets one component of a transform's world position, local position or local scale.
 * It reads the Vector3, changes one field and writes the whole vector back. Transform returns
 * these vectors as struct copies, so a single field cannot be assigned directly.
 */
using UnityEngine;

public static class TransformExtensions
{
    /// <summary>
    /// World space: the parent's transform is taken into account, unlike SetLocalY.
    /// </summary>
    public static void SetY(this Transform transform, float y)
    {
        Vector3 position = transform.position;
        position.y = y;
        transform.position = position;
    }

    public static void SetZ(this Transform transform, float z)
    {
        Vector3 position = transform.position;
        position.z = z;
        transform.position = position;
    }

    /// <summary>
    /// Relative to the parent; for a root transform this is the same as setting the world x.
    /// </summary>
    public static void SetLocalX(this Transform transform, float x)
    {
        Vector3 localPosition = transform.localPosition;
        localPosition.x = x;
        transform.localPosition = localPosition;
    }

    public static void SetLocalY(this Transform transform, float y)
    {
        Vector3 localPosition = transform.localPosition;
        localPosition.y = y;
        transform.localPosition = localPosition;
    }

    public static void SetLocalZ(this Transform transform, float z)
    {
        Vector3 localPosition = transform.localPosition;
        localPosition.z = z;
        transform.localPosition = localPosition;
    }

    /// <summary>
    /// Sets localScale only; the world scale still multiplies in the parents' scales.
    /// </summary>
    public static void SetScaleX(this Transform transform, float x)
    {
        Vector3 localScale = transform.localScale;
        localScale.x = x;
        transform.localScale = localScale;
    }

    public static void SetScaleY(this Transform transform, float y)
    {
        Vector3 localScale = transform.localScale;
        localScale.y = y;
        transform.localScale = localScale;
    }

    // Gives the transform and every transform under it the same local scale.
    public static void SetScaleOfChildrenAndParent(this Transform transform, Vector3 scale)
    {
        // The true argument includes inactive children. Each local scale is set, so world scales
        // compound: with (2,2,2), a direct child ends up 4 times its size in world space.
        foreach (Transform child in transform.GetComponentsInChildren<Transform>(true))
        {
            child.localScale = scale;
        }
    }
}
