/*
 * Defines a straight string between two transforms, gives positions along it by linear
 * interpolation, and draws it as a gizmo line.
 */
using UnityEngine;

namespace VALLARIA
{
    public class NOIZE_GuitarStringPath : MonoBehaviour
    {
        [SerializeField] private Transform _startPosition;
        [SerializeField] private Transform _endPosition;

        [SerializeField] private Color _stringColor = Color.white;

        /// <summary>
        /// These fall back to the origin when a transform is unassigned, unlike GetPosition and
        /// OnDrawGizmos, which need both.
        /// </summary>
        public Vector3 startPosition => _startPosition ? _startPosition.position : Vector3.zero;
        public Vector3 endPosition => _endPosition ? _endPosition.position : Vector3.zero;
        public Color stringColor => _stringColor;

        public Vector3 GetPosition(float _time)
        {
            return Vector3.Lerp(_startPosition.position, _endPosition.position, _time);
        }

        protected void OnDrawGizmos()
        {
            Gizmos.DrawLine(_startPosition.position, _endPosition.position);
        }
    }
}
