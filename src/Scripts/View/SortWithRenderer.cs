/*
 * Keeps this object's renderer drawn relative to another renderer. It copies that renderer's
 * sorting layer at Start, then every LateUpdate sets its own sorting order to the other's plus an
 * offset, and can also pin its position to a SpriteComponent and zero its Y rotation, in edit mode
 * as well as play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SortWithRenderer : MonoBehaviour
{
    [SerializeField] private RalleLio.SpriteComponent _spriteComponentToSortWith;
    [SerializeField] private Renderer _rendererToSortWith;
    [SerializeField] private int sortOffset;
    [SerializeField] private Vector3 _positionOffset;
    [SerializeField] private bool _clearYRotation = true;

    private Renderer _myRenderer;
    void Start()
    {
        _myRenderer = GetComponent<Renderer>();
        if (_spriteComponentToSortWith != null)
            _rendererToSortWith = _spriteComponentToSortWith.spriteRenderer;

        SetRendererToSortWith(_rendererToSortWith);
    }

    //Mostly for Editor
    void LateUpdate()
    {
        // Picks up the sprite renderer later if the SpriteComponent had none at Start; on this
        // path the sorting layer is not copied.
        if(_rendererToSortWith == null && _spriteComponentToSortWith != null)
            _rendererToSortWith = _spriteComponentToSortWith.spriteRenderer;


        if (_rendererToSortWith == null)
            return;

        _myRenderer.sortingOrder = _rendererToSortWith.sortingOrder + sortOffset;
        if (_spriteComponentToSortWith != null)
        {
            if (_positionOffset != Vector3.zero)
            {
                Vector3 _offset = _positionOffset;
                // The offset is scaled by the SpriteComponent's world scale only when that
                // component is this object's direct parent. For example, an offset of (1,0,0)
                // under a parent with lossy scale 2 becomes (2,0,0).
                if (_spriteComponentToSortWith.transform == transform.parent)
                {
                    _offset.Scale(_spriteComponentToSortWith.transform.lossyScale);
                }

                transform.position = (Vector3)_spriteComponentToSortWith.RendererPosition + _offset;
            }
        }

        if (_clearYRotation)
        {
            transform.rotation = Quaternion.Euler(transform.eulerAngles.x, 0, transform.eulerAngles.z);
        }
    }

    public void SetRendererToSortWith(Renderer rendererToSortWith)
    {
        if (rendererToSortWith)
        {
            _rendererToSortWith = rendererToSortWith;
            _myRenderer.sortingLayerID = rendererToSortWith.sortingLayerID;
        }
    }
}
