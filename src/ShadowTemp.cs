/*
 * Keeps a shadow sprite under an object by box-casting downward every LateUpdate and snapping to
 * the first surface on the Default layer. Start binds the shadow to this GameObject and the
 * collider on itself or a parent; without a collider the component disables itself. The sprite is
 * shown white on a hit and made fully transparent when nothing is found within 20 units.
 */
using UnityEngine;

public class ShadowTemp: MonoBehaviour
{
    public Collider Collider;
    [NaughtyAttributes.BoxGroup("References")]
    [SerializeField] protected GameObject ShadowObject;
    protected RalleLio.SpriteComponent _shadowSpriteComponent;
    [NaughtyAttributes.BoxGroup("Misc")]
    [SerializeField] protected bool PermanentShadow;
    public float fOffsetY = 0f;
    private bool _LastRaycastShadowHit = false;
    private RaycastHit _raycastHit_Shadow = new RaycastHit();

    // Start is called before the first frame update
    void Start()
    {
        // Overrides any serialized reference, so the object that gets moved is always this one.
        ShadowObject = this.gameObject;

        this.Collider = this.GetComponentInParent<Collider>();
        this._shadowSpriteComponent = this.GetComponentInChildren<RalleLio.SpriteComponent>();

        if (this.Collider == null)
        {
            Debug.LogError("MissingCollider in parent");
            this.enabled = false;
        }

        Transform parent = transform.parent;
        if (parent != null)
        {
            UnityEngine.Transform mesh = parent.Find("Sprite");
            if (mesh == null)
            {
                mesh = parent.Find("sprite");
            }

            if (mesh != null)
            {
                RalleLio.SpriteComponent scal = mesh.GetComponent<RalleLio.SpriteComponent>();

                if (scal != null && _shadowSpriteComponent != null)
                {
                }
            }
        }
    }

    void SetColor(Color inColor)
    {
        if (_shadowSpriteComponent != null)
        {
            _shadowSpriteComponent.color = inColor;
        }
    }

    void OnEnabled()
    {
        TempShadow();
    }

    void LateUpdate()
    {
        TempShadow();
    }

    void TempShadow()
    {
        float distance = 20f;
        RaycastHit hit;
        hit = new RaycastHit();

        if (Collider == null)
        {
            Collider = GetComponent<Collider>();
        }

        if (Collider == null)
        {
            return;
        }

        Vector3 origin = Collider.bounds.center;
        Vector3 extents = Collider.bounds.extents;
        // Shrinking each extent by 0.01 keeps the cast box just inside the collider's bounds.
        extents.x -= 0.01f;
        extents.y -= 0.01f;
        extents.z -= 0.01f;
        // Triggers and every layer except Default are ignored, so only Default-layer geometry
        // below can receive the shadow.
        _LastRaycastShadowHit = Physics.BoxCast(origin, extents, Vector3.down, out _raycastHit_Shadow, transform.rotation, distance, 1 << LayerMask.NameToLayer("Default"), QueryTriggerInteraction.Ignore);
        if (_raycastHit_Shadow.collider == null)
        {
            if(!PermanentShadow)
            {
            }
            SetColor(Color.clear);
        }
        else
        {
            SetColor(Color.white);
            // Keeps the current x and z and sets only y to the hit point, placing the shadow
            // directly beneath on the surface.
            ShadowObject.transform.position = transform.position;
            ShadowObject.transform.SetY(_raycastHit_Shadow.point.y);
            
        }
    }

}
