/*
 * Clamps a position so z stays in range and x stays within a width interpolated between bottom and
 * top edges.
 */
using UnityEngine;

public static class Helper_Level
{
    public static Vector3 ClampWithLevel(Vector3 inClampFrom, Vector2 minMaxZ, Vector3 minMaxTopX, Vector2 minMaxBottomX)
    {
        float z = Mathf.Clamp(inClampFrom.z, minMaxZ.x, minMaxZ.y);

        float z_offset = Mathf.InverseLerp(minMaxZ.x, minMaxZ.y, z);

        float xTopHalfRange = (minMaxTopX.y - minMaxTopX.x) * 0.5f;
        float xTopMin = minMaxTopX.y - xTopHalfRange;

        float xBottomHalfRange = (minMaxBottomX.y - minMaxBottomX.x) * 0.5f;
        float xBottomMin = minMaxBottomX.y - xBottomHalfRange;

        // For example, z range (0,10) and z 5 give 0.5, while bottom (-4,4) and top (-2,2) give
        // centre 0 and half-width 3, so x clamps to [-3,3].
        float xRange = Mathf.Lerp(xBottomMin, xTopMin, z_offset);
        float xHalfRange = Mathf.Lerp(xBottomHalfRange, xTopHalfRange, z_offset);

        float x = Mathf.Clamp(inClampFrom.x, xRange - xHalfRange, xRange + xHalfRange);

        inClampFrom.x = x;
        inClampFrom.z = z;

        return inClampFrom;
    }
}
