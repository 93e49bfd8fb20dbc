/*
 * Pins a spawned apple to this object. Enabling creates a weightless, still copy parented here.
 * Each physics step moves that copy back to this position. Once the apple is destroyed or
 * inactive, the object disables itself, which destroys any copy that remains.
 */
using UnityEngine;

namespace VALLARIA
{
    public class YamadaForceFieldObject_Apple : MonoBehaviour
    {
        public GameObject _AppleToHealWith;

        private GameObject _ActiveApple;
        Rigidbody appleRigidbody;

        private void OnEnable() {

            _ActiveApple = Instantiate(_AppleToHealWith);
            appleRigidbody = _ActiveApple.GetComponent<Rigidbody>();
            InteractEntity_Drop _InteractEntity_Drop = _ActiveApple.GetComponent<InteractEntity_Drop>();

            _InteractEntity_Drop.SetTargetVelocity(Vector3.zero);
            _InteractEntity_Drop.SetGravity(0.0f);
            _InteractEntity_Drop.SetHasSpawnAnim(false);

            _ActiveApple.transform.SetParent(this.transform);
            _ActiveApple.transform.localPosition = Vector3.zero;
        }

        private void OnDisable() {
            if(_ActiveApple != null) {
                Destroy(_ActiveApple);
            }
        }

        private void FixedUpdate() {
            // Unity makes a destroyed object compare equal to null, so this also catches an apple
            // destroyed elsewhere.
            if(_ActiveApple == null || _ActiveApple.activeSelf == false) {
                gameObject.SetActive(false);
            }else {
                // Moving through the rigidbody keeps the apple on this position on every physics
                // step.
                appleRigidbody.MovePosition(this.transform.position);
            }

        }
    }
}
