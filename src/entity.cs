/*
 * Base MonoBehaviour that gives each entity Facing and Sprites helpers bound to its own
 * GameObject.
 */
using UnityEngine;

public class Entity : MonoBehaviour
{
    public Facing Facing;
    public Sprites Sprites;

    protected virtual void Awake()
    {
        this.Facing  = new Facing(this.gameObject);
        this.Sprites = new Sprites(this.gameObject);

        // Subclasses that override Awake must call base.Awake, or Facing and Sprites stay null.
        InitSprites();
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
    }

    protected virtual void FixedUpdate()
    {
    }

    protected virtual void LateUpdate()
    {
    }

    protected virtual void InitSprites()
    {
        this.Sprites.AutoAddSprites();
    }
}
