/*
 * Measures how far a tagged transform's local position has moved since the last sample.
 * StartAnimation sets the baseline to zero, so the first GetOffset returns the whole local
 * position; UpdateOldPosition then stores the current local position, so later offsets give only
 * the change since that call. Each axis counts as active only while the tag exists, is active in
 * the hierarchy and has that axis flag set.
 */
using Rewired;
using VALLARIA;
using UnityEngine;

public class AnimMover
{
    public bool IsActiveX
    {
        get
        {
            return (this._moverTag != null && this._moverTag.gameObject.activeInHierarchy && this._moverTag.IncludeX);
        }
    }
    public bool IsActiveY
    {
        get
        {
            return (this._moverTag != null && this._moverTag.gameObject.activeInHierarchy && this._moverTag.IncludeY);
        }
    }
    public bool IsActive
    {
        get
        {
            return this.IsActiveX || this.IsActiveY;
        }
    }
    
    public AnimMover(AnimMoverTag moverTag)
    {
        this._moverTag = moverTag;
    }

    public void StartAnimation()
    {
        this._oldLocalPosition = Vector2.zero;
    }

    public Vector2 GetOffset()
    {
        // Example: baseline (0.1, 0) and local position (0.3, 0.2) give an offset of (0.2, 0.2).
        return ((Vector2)this._moverTag.transform.localPosition - this._oldLocalPosition);
    }

    public void UpdateOldPosition()
    {
        if (this._moverTag == null)
        {
            return;
        }
        this._oldLocalPosition = this._moverTag.transform.localPosition;
    }
    public Vector3 TagPostion()
    {
        return this._moverTag.transform.position;
    }

    private readonly AnimMoverTag _moverTag;
    
    private Vector2 _oldLocalPosition;
}
