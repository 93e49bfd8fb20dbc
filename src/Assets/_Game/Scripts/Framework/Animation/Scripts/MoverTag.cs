/*
 * Marks a point for AnimMover and draws a small green wire sphere at it; during play the sphere's
 * x is mirrored by the parent Entity's facing and its y is set to the entity's height.
 */
using UnityEngine;

public class AnimMoverTag : MonoBehaviour
{
    private void Awake()
    {
        this._entity = base.GetComponentInParent<Entity>();
    }
    private void OnDrawGizmos()
    {
        Vector3 position = base.transform.position;

        if (Application.isPlaying)
        {
            // Only the z of this value is kept, because x and y are replaced on the next two
            // lines.
            position = base.transform.position - base.transform.localPosition;
            // Example: world x 5, local x 0.4 and facing sign 1 give 5 - 0.4 = 4.6.
            position.x = base.transform.position.x + (-this._entity.Facing.FacingSign * base.transform.localPosition.x);
            position.y = this._entity.transform.position.y;
        }
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(position, 0.05f);
        
    }
    
    public bool IncludeY;
    
    public bool IncludeX = true;
    
    private Entity _entity;
}
