using System.Collections;
using UnityEngine;

// Takes the camera off the Cinemachine brain and pans it to a point (e.g. a character speaking in a cutscene).
public class Camera_LerpToPoint : MonoBehaviour
{
    [SerializeField] float _lerpDuration = 0.5f;

    private Transform _lerpTarget;
    private Coroutine _lerpRoutine;

    public void SetLerpToPosition(Transform target)
    {
        _lerpTarget = target;
    }

    // bKeepBrainOff: stay on the point afterwards; otherwise the brain takes the camera back once there.
    public void LerpToPosition(bool bKeepBrainOff)
    {
        if (_lerpTarget == null)
        {
            return;
        }

        if (_lerpRoutine != null)
        {
            StopCoroutine(_lerpRoutine);
        }
        _lerpRoutine = StartCoroutine(CoLerpToPosition(bKeepBrainOff));
    }

    public void ToggleBrain(bool bEnable)
    {
        GameplayCamera.instance.EnableCinemachineBrain(bEnable);
    }

    IEnumerator CoLerpToPosition(bool bKeepBrainOff)
    {
        ToggleBrain(false);

        Transform cameraTransform = GameplayCamera.instance.GetCameraTransform(false);
        Vector3 start = cameraTransform.position;
        float time = 0f;

        while (time < _lerpDuration)
        {
            time += Time.deltaTime;
            Vector3 position = start;
            position.x = Mathf.Lerp(start.x, _lerpTarget.position.x, Mathf.Clamp01(time / _lerpDuration));
            cameraTransform.position = position;
            yield return null;
        }

        if (!bKeepBrainOff)
        {
            ToggleBrain(true);
        }
        _lerpRoutine = null;
    }
}
