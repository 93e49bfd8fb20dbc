/*
 * Each frame, moves this object to the target sprite's renderer position raised by the height
 * offset. Z is fixed at zero, and x can optionally be pinned to a set value.
 */
using UnityEngine;

public class CameraTarget : MonoBehaviour
{
    [SerializeField]
    private RalleLio.SpriteComponent _targetSprite;
    [SerializeField]
    private float _heightOffset;
    [SerializeField]
    private bool _ForceXPosition = false;
    [SerializeField]
    private float _XPosition = 0;

    private void Update()
    {
        Vector3 newPos = new Vector3(_targetSprite.RendererPosition.x, _targetSprite.RendererPosition.y + _heightOffset, 0.0f);
        if (_ForceXPosition)
        {
            newPos.x = _XPosition;
        }
        transform.position = newPos;
    }
}
