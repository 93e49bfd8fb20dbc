/*
 * Adds a back-and-forth position jolt to a Cinemachine virtual camera. Each Shake call restarts
 * one coroutine. Every IterationIncrement seconds it writes an offset along one direction and
 * flips its sign, holding full intensity for InitialTime and then shrinking it over FalloffTime.
 * PostPipelineStageCallback reads that shared offset after the Noise stage and adds it to the
 * camera state's position correction. CameraShakeDesc carries the tuning values.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Cinemachine
{
    [ExecuteInEditMode]
    [SaveDuringPlay]
    [AddComponentMenu("")] // Hide in menu
    public class CameraShake : CinemachineExtension
    {
        /// <summary>
        /// Handle of the running shake coroutine; it is non-null exactly while a shake is active,
        /// which is how GetOffset decides whether to apply anything.
        /// </summary>
        private IEnumerator _shakeRoutine;

        private Vector3 _shakeVector;
        private readonly CameraShakeDesc _defaultDesc = new CameraShakeDesc();

        protected override void PostPipelineStageCallback(
            CinemachineVirtualCameraBase vcam,
            CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
        {
            // Runs once per pipeline pass, after the Noise stage; all other stages return
            // untouched.
            if (stage != CinemachineCore.Stage.Noise)
                return;

            // The offset is only applied to cameras that also carry a CinemachineConfiner; without
            // one, shaking has no visible effect.
            CinemachineConfiner confiner = vcam.GetComponent<CinemachineConfiner>();

            if (confiner != null)
            {
                Vector3 offset = GetOffset();

                if (offset != Vector3.zero)
                {
                    confiner.m_Damping = 0;

                    // Only adjust the correction when this transform has being shaken
                    state.PositionCorrection += offset;
                }
                else
                {
                    confiner.m_Damping = 0;
                }
            }
        }

        Vector3 GetOffset()
        {
            // A stale _shakeVector left by a stopped coroutine is ignored, because Stop clears the
            // handle without zeroing the vector.
            return _shakeRoutine == null ? Vector3.zero : _shakeVector;
        }

        /// <summary>
        /// Copies the defaults except InitialTime. Constant is not passed, so it stays false and
        /// the shake always ends.
        /// </summary>
        public void Shake(float initialTime = 0.15f)
        {
            Shake(new CameraShakeDesc(_defaultDesc.InitialIntensity, initialTime, _defaultDesc.FalloffTime, _defaultDesc.IterationIncrement, _defaultDesc.RandomDirection, _defaultDesc.Direction));
        }

        public void Shake(CameraShakeDesc description)
        {
            // Stopping first keeps at most one coroutine writing _shakeVector; a new shake
            // restarts at full intensity.
            if (_shakeRoutine != null)
            {
                StopCoroutine(_shakeRoutine);
            }

            _shakeRoutine = _Shake(description);
            StartCoroutine(_shakeRoutine);
        }

        public void Shake(float initialTime, float intensity)
        {
            Shake(new CameraShakeDesc(intensity, initialTime, _defaultDesc.FalloffTime, _defaultDesc.IterationIncrement, _defaultDesc.RandomDirection, _defaultDesc.Direction));
        }

        private IEnumerator _Shake(CameraShakeDesc description)
        {
            // Both branches yield a unit vector, so intensity alone sets the offset length.
            var direction = !description.RandomDirection ? description.Direction.normalized : UnityEngine.Random.insideUnitCircle.normalized;
            float intensity = description.InitialIntensity;

            // Initial shake to begin routine
            float timer = description.InitialTime;
            float lastTime = Time.time;
            // With Constant set, this loop never exits and only Stop or a new Shake ends it.
            while (timer > 0 || description.Constant)
            {
                _shakeVector = new Vector2(direction.x * intensity, direction.y * intensity);
                // Flipping the sign each step makes the camera alternate between +offset and
                // -offset.
                intensity *= -1.0f;

                // The timer counts real elapsed game time, not iterations, so frame hitches
                // shorten the number of swings.
                timer -= Time.time - lastTime;
                lastTime = Time.time;

                yield return new WaitForSeconds(description.IterationIncrement);
            }

            // Fall off the shake to finish routine
            timer = description.FalloffTime;
            // The decrement spreads the current magnitude over the expected step count. With the
            // defaults, 0.125 / (0.6 / 0.025) = 0.125 / 24 ≈ 0.0052 per step. Abs is needed
            // because the sign may be negative after the first loop.
            float decrementAmount = Mathf.Abs(intensity) / (description.FalloffTime / description.IterationIncrement);
            while (timer > 0)
            {
                _shakeVector = new Vector2(direction.x * intensity, direction.y * intensity);
                intensity *= -1.0f;

                // Subtracting along the current sign moves the value toward zero whichever side it
                // is on.
                intensity += -Mathf.Sign(intensity) * decrementAmount;

                timer -= Time.time - lastTime;
                lastTime = Time.time;

                yield return new WaitForSeconds(description.IterationIncrement);
            }
            // A shake that ends normally leaves no residual offset and marks itself inactive.
            _shakeVector = Vector3.zero;
            _shakeRoutine = null;
        }

        public void Stop()
        {
            if (_shakeRoutine != null)
            {
                StopCoroutine(_shakeRoutine);
                _shakeRoutine = null;
            }
        }
    }
}

/// <summary>
/// Plain serializable settings, so a description can be edited in the Inspector. Times are in
/// seconds, and intensity is in world units along Direction.
/// </summary>
[System.Serializable]
public class CameraShakeDesc
{
    public bool RandomDirection = false;
    public bool Constant = false;
    public float InitialIntensity = 0.125f;
    public float InitialTime = 0.15f;
    public float FalloffTime = 0.6f;
    public float IterationIncrement = 0.025f;
    public Vector2 Direction = Vector2.up;

    public CameraShakeDesc() { }

    /// <summary>
    /// Direction defaults to the zero vector here, unlike the field initializer, which uses
    /// Vector2.up.
    /// </summary>
    public CameraShakeDesc(float initialIntensity, float initialTime, float falloffTime, float iterationIncrement = 0.025f, bool randomDirection = false, Vector2 direction = default(Vector2), bool constant = false)
    {
        InitialIntensity = initialIntensity;
        InitialTime = initialTime;
        FalloffTime = falloffTime;
        IterationIncrement = iterationIncrement;
        RandomDirection = randomDirection;
        Direction = direction;
        Constant = constant;
    }
}
