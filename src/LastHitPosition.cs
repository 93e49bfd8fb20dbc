/*
 * Stores one hit point computed from an attacking collider and a defending collider; callers read
 * it back with Get.
 */
using UnityEngine;

public class LastHitPosition
{
    private Vector3 _position = Vector3.zero;

    public LastHitPosition() {}

    public Vector3 Get()
    {
        return _position;
    }

    public void SetPositionFromColliders(Collider attackCollider, Collider defenseCollider)
    {
        _position.x = (attackCollider.bounds.center.x + defenseCollider.bounds.center.x) / 2f;
        _position.y = attackCollider.bounds.center.y;
        _position.z = defenseCollider.transform.position.z - 0.1f;
        
		// Y is clamped to the middle half of the defender, since the margin is a quarter of its
		// height. A defender centered at y 1 with height 2 allows 0.5 to 1.5.
		float totalSizeY = defenseCollider.bounds.size.y/2f;
		float margin = totalSizeY/2f;
		
		float topY = defenseCollider.bounds.center.y + margin;
		float bottomY = defenseCollider.bounds.center.y - margin;
		
        if (_position.y > topY)
		{
            _position.y = topY;
		}
        else if (_position.y < bottomY)
		{
            _position.y = bottomY;
		}
    }
	
	public void SetPositionFromColliderBounds(Collider attackCollider, Collider defenseCollider)
    {
        _position = defenseCollider.ClosestPointOnBounds(attackCollider.bounds.center);
    }
}
