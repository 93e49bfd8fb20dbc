/*
 * Marks a climbable object such as a ladder or rope and tells combat entities when they start or
 * stop touching it. Each instance registers its own MeshCollider in a static collider-to-Climable
 * map in Awake and removes it in OnDestroy, so other code can find the Climable behind a collider
 * it hit. Contacts from both triggers and physical collisions are filtered to the EntityCollision
 * layer and forwarded to the entity's Climb component.
 */
using System.Collections.Generic;
using UnityEngine;
using RalleLio;

public class Climable : MonoBehaviour 
{
    /// <summary>
    /// Shared by all instances; entries are removed on destroy, so it holds only colliders whose
    /// Climable still exists.
    /// </summary>
    private static Dictionary<Collider,Climable> _DictionaryColliderClimable = new Dictionary<Collider, Climable>();

    /// <summary>
    /// Returns null for a collider that was never registered.
    /// </summary>
    public static Climable GetClimableFromCollider(Collider inCollider)
    {
        if (_DictionaryColliderClimable.ContainsKey(inCollider))
        {
            return _DictionaryColliderClimable[inCollider];
        }
        return null;
    }

    private static void AddDictionary(Collider inCollider, Climable inClimable)
    {
        if(_DictionaryColliderClimable == null)
        {
            _DictionaryColliderClimable = new Dictionary<Collider, Climable>();
        }

        if (inCollider == null)
        {
            return;
        }
        if (inClimable == null)
        {
            return;
        }

        // A collider that is already mapped keeps its first Climable; later registrations are
        // ignored.
        if (_DictionaryColliderClimable.ContainsKey(inCollider))
        {
            return;
        }
        _DictionaryColliderClimable.Add(inCollider, inClimable);
    }

    private static void RemoveDictionary(Collider inCollider)
    {
        if (_DictionaryColliderClimable == null)
        {
            _DictionaryColliderClimable = new Dictionary<Collider, Climable>();
        }

        if (inCollider == null)
        {
            return;
        }
        if (!_DictionaryColliderClimable.ContainsKey(inCollider))
        {
            return;
        }

        _DictionaryColliderClimable.Remove(inCollider);
    }

   

    public float Height;
    public bool  LockPlayerX;                       // For non-grid-locked ladders, whether the player should be locked to the ladder's x position while on it.

    public bool  LockZPos    = true;

    // ==================================================================================================
    // public properties
    // ==================================================================================================
    public float WorldHeight
    {
        // Top of the climbable in world terms: the mesh's planeShift plus the authored Height,
        // e.g. planeShift 2 and Height 3 give 5.
        get { return _mesh.planeShift + Height; }
    }

    public MeshCollider    meshCollider
    {
        get
        {
            return _meshCollider;
        }
    }

    private RalleLio.Mesh _mesh;
    private MeshCollider _meshCollider = null;

    private void Awake()
    {
        // All climbed objects (ladders, ropes) have a 3D Mesh used for collision.
        _mesh = GetComponentInChildren<RalleLio.Mesh>();
        _meshCollider = GetComponent<MeshCollider>();

        // If this object has no MeshCollider, AddDictionary returns early and
        // GetClimableFromCollider never finds this climbable.
        AddDictionary(_meshCollider, this);
    }

    private void OnDestroy()
    {
        RemoveDictionary(_meshCollider);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only colliders on the EntityCollision layer count, so other colliders on an entity
        // neither start nor end contact.
        if (other.gameObject.layer != LayerMask.NameToLayer("EntityCollision"))
        {
            return;
        }

        CombatEntity combatEntity = other.GetComponent<CombatEntity>();
        
        if(combatEntity == null)
        {
            return;
        }

        combatEntity.Climb.TouchClimableSurface(this);
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer != LayerMask.NameToLayer("EntityCollision"))
        {
            return;
        }

        CombatEntity combatEntity = other.GetComponent<CombatEntity>();

        if (combatEntity == null)
        {
            return;
        }

        combatEntity.Climb.UntouchClimableSurface();
    }

    private void OnCollisionEnter(Collision other)
    {
        if (other.gameObject.layer != LayerMask.NameToLayer("EntityCollision"))
        {
            return;
        }

        CombatEntity combatEntity = other.gameObject.GetComponent<CombatEntity>();

        if (combatEntity == null)
        {
            return;
        }

        combatEntity.Climb.TouchClimableSurface(this);
    }

    private void OnCollisionExit(Collision other)
    {
        if (other.gameObject.layer != LayerMask.NameToLayer("EntityCollision"))
        {
            return;
        }

        CombatEntity combatEntity = other.gameObject.GetComponent<CombatEntity>();

        if (combatEntity == null)
        {
            return;
        }

        combatEntity.Climb.UntouchClimableSurface();
    }

    public Bounds Bounds()
    {
        // World-space bounds of the MeshCollider found in Awake.
        return _meshCollider.bounds;
    }
}
