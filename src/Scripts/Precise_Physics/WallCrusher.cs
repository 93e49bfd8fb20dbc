using UnityEngine;

// A wall that closes in on the play area; a character knocked against it holds it back for a moment.
public class WallCrusher : MonoBehaviour
{
    [SerializeField]
    private Vector3 _moveVelocity = new Vector3(1f, 0f, 0f);

    [SerializeField]
    private float _travelDistance = 5f;

    [SerializeField]
    private float _pauseDuration = 0.5f;

    private float _travelled;
    private float _pauseTimer;

    private void FixedUpdate()
    {
        if (_pauseTimer > 0f)
        {
            _pauseTimer -= Time.fixedDeltaTime;
            return;
        }

        if (_travelled >= _travelDistance)
        {
            return;
        }

        Vector3 step = _moveVelocity * Time.fixedDeltaTime;
        transform.position += step;
        _travelled += step.magnitude;
    }

    public void WallHitPause()
    {
        _pauseTimer = _pauseDuration;
    }
}
