/*
 * Keeps the alert object under this object while this component is enabled, and switches the alert
 * on and off together with the component.
 */
using UnityEngine;

namespace VALLARIA
{
    // While enabled, shows a warning marker on the ground under an incoming object.
    public class IncomingAlertObject : MonoBehaviour
    {
        [SerializeField]
        private GameObject _alert;

        private float _groundY;

        private void Awake()
        {
            if (_alert != null)
            {
                // Only the alert's starting height is stored, and LateUpdate reuses it every
                // frame, so the alert follows this object in x and z but never in y.
                _groundY = _alert.transform.position.y;
            }
        }

        private void OnEnable()
        {
            if (_alert != null)
            {
                _alert.SetActive(true);
            }
        }

        private void OnDisable()
        {
            if (_alert != null)
            {
                _alert.SetActive(false);
            }
        }

        private void LateUpdate()
        {
            if (_alert != null)
            {
                _alert.transform.position = new Vector3(transform.position.x, _groundY, transform.position.z);
            }
        }
    }
}
