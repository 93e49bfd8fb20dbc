using UnityEngine;

/// <summary>
/// This script abstracts details regarding this game's approach to visualize the HUD letterboxing using the 
/// camera's border as the letterbox - CameraBorder reads the binding camera's orthographic size and letterbox height
/// and modifies its own `PolygonCollider2D` for pixel-perfect behavior. This behavior allows designers to account for
/// letterboxing in level design.
/// </summary>
[RequireComponent(typeof(PolygonCollider2D))]
public class CameraBorder : MonoBehaviour
{
    private PolygonCollider2D _polygonCollider;
    //cache reference to camera so we can get size info from it
    private Camera _camera;

    [Tooltip("Height in pixels of the HUD letterbox black bar")]
    [SerializeField]
    private int _letterboxHeight = 120;

    void Awake()
    {
        _polygonCollider = GetComponent<PolygonCollider2D>();

        _camera = transform.root.GetComponentInChildren<Camera>();
    }

    void Start()
    {
        ResizeBorderHeight();
    }

    private void ResizeBorderHeight()
    {
        //parameterized looknups/divisors
        const float vertRes = 1080f;
        const float bitsPerPixel = 32f;

        //ortho size is half the screen height in world units.
        float pixelsPerUnit = vertRes / (_camera.orthographicSize * 2f * bitsPerPixel);

        //match the height of the letterbox in world units
        float heightInUnits = _letterboxHeight / pixelsPerUnit / bitsPerPixel;

        Vector2[] polygonCap = _polygonCollider.points;

        // extend the box regardless of letterbox side
        for (int i = 0; i < polygonCap.Length; i++)
        {
            polygonCap[i].y += polygonCap[i].y < 0 ? -heightInUnits : heightInUnits;
        }

        //assign the new points back to the collider
        _polygonCollider.points = polygonCap;
    }
}
