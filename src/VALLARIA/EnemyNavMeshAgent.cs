/*
 * Keeps one enemy's NavMesh path as an array of corners and hands them out one at a time. The AI
 * calls CalculatePath often, but it replans only when forced, when the destination has moved more
 * than _recalculateDistance, when _recalculateInterval has built up, or when there is no path;
 * GetNextCorner then skips corners already reached. Position is the enemy's once
 * InitFromEnemyEntity has run, and this object's before that. The area queries sample the NavMesh
 * near that position to find the area the enemy stands on.
 */
using UnityEngine;
using UnityEngine.AI;

namespace VALLARIA
{
    // Paths an enemy over the NavMesh; the AI states walk it corner by corner with their own input.
    public class EnemyNavMeshAgent : MonoBehaviour
    {
        /// <summary>
        /// Seconds between replans, counted only from Time.deltaTime added in CalculatePath calls.
        /// </summary>
        [SerializeField]
        private float _recalculateInterval = 0.25f;

        [SerializeField]
        private float _recalculateDistance = 0.5f;

        /// <summary>
        /// Horizontal distance at which a corner counts as reached.
        /// </summary>
        [SerializeField]
        private float _cornerReachedDistance = 0.1f;

        /// <summary>
        /// Height tolerance for reaching a corner, also used by AtDestination.
        /// </summary>
        [SerializeField]
        private float _cornerReachedHeight = 0.25f;

        /// <summary>
        /// Search radius for snapping a destination and for looking up an area.
        /// </summary>
        [SerializeField]
        private float _sampleDistance = 1.0f;

        private EnemyEnitity _enemy;
        private NavMeshPath _navMeshPath;
        /// <summary>
        /// Empty means no path; GetNextCorner then returns the enemy's own position.
        /// </summary>
        private Vector3[] _corners = new Vector3[0];
        private int _cornerIndex;
        private Vector3 _destination;
        private float _timer;
        /// <summary>
        /// Starts at -1, so the first DoWeSwitchLocation call made on the NavMesh reports a switch.
        /// </summary>
        private int _currentArea = -1;

        public bool IsLastCalculationSuccessful { get; private set; }

        private Vector3 Position
        {
            get { return _enemy != null ? _enemy.transform.position : transform.position; }
        }

        public void InitFromEnemyEntity(EnemyEnitity enemy)
        {
            _enemy = enemy;
            ResetPath();
        }

        public void ResetPath()
        {
            ResetPath(Position);
        }

        public void ResetPath(Vector3 destination)
        {
            _destination = destination;
            _corners = new Vector3[0];
            _cornerIndex = 0;
            // A full timer and empty corners both make the next CalculatePath replan.
            _timer = _recalculateInterval;
            IsLastCalculationSuccessful = false;
        }

        // Recalculates when forced, when the destination moved, or when the interval has passed since the last one.
        public void CalculatePath(Vector3 destination, bool bIncludeJump, bool bSampleDestination, bool bForceCalculation = false)
        {
            _timer += Time.deltaTime;

            // Compared with the last destination asked for, not with the snapped target.
            bool bDestinationMoved = (destination - _destination).magnitude > _recalculateDistance;
            if (!bForceCalculation && !bDestinationMoved && _timer < _recalculateInterval && _corners.Length > 0)
            {
                return;
            }

            _timer = 0f;
            _destination = destination;

            Vector3 target = destination;
            NavMeshHit hit;
            // With no NavMesh within _sampleDistance, the raw destination is used.
            if (bSampleDestination && NavMesh.SamplePosition(destination, out hit, _sampleDistance, NavMesh.AllAreas))
            {
                target = hit.position;
            }

            int areaMask = NavMesh.AllAreas;
            int jumpArea = NavMesh.GetAreaFromName("Jump");
            if (!bIncludeJump && jumpArea >= 0)
            {
                // Clears the Jump area's bit, so with Jump as area 2 the mask loses 4; a missing
                // Jump area gives -1 and leaves the mask whole.
                areaMask &= ~(1 << jumpArea);
            }

            if (_navMeshPath == null)
            {
                _navMeshPath = new NavMeshPath();
            }

            // A path with no corners counts as a failure, and on failure the corners are emptied.
            IsLastCalculationSuccessful = NavMesh.CalculatePath(Position, target, areaMask, _navMeshPath) && _navMeshPath.corners.Length > 0;
            _corners = IsLastCalculationSuccessful ? _navMeshPath.corners : new Vector3[0];
            _cornerIndex = 0;
        }

        // True once when the enemy has walked into another NavMesh area (Jump, Climb, ...).
        public bool DoWeSwitchLocation(out int nNewArea)
        {
            nNewArea = GetAreaAt(Position);
            if (nNewArea == _currentArea)
            {
                return false;
            }

            _currentArea = nNewArea;
            // Stepping off the NavMesh stores -1 but returns false, so stepping back on counts as
            // a switch.
            return nNewArea >= 0;
        }

        public void ResetTimer()
        {
            _timer = 0f;
        }

        public Vector3 GetNextCorner()
        {
            Vector3 position = Position;
            if (_corners.Length == 0)
            {
                return position;
            }

            // Skips every reached corner but never the last: with corners A, B and C, where A and
            // B are reached, C is returned until the path changes.
            while (_cornerIndex < _corners.Length - 1 && IsReached(_corners[_cornerIndex], position))
            {
                _cornerIndex++;
            }
            return _corners[_cornerIndex];
        }

        public Vector3[] GetPath()
        {
            return _corners;
        }

        public Vector3 GetDestination()
        {
            // With no path, falls back to the last destination asked for.
            return _corners.Length > 0 ? _corners[_corners.Length - 1] : _destination;
        }

        public bool AreWeInJumpArea()
        {
            int area = GetAreaAt(Position);
            // The area >= 0 test stops -1 from matching a missing Jump area.
            return area >= 0 && area == NavMesh.GetAreaFromName("Jump");
        }

        public bool AtDestination(float fTolerance)
        {
            Vector3 offset = GetDestination() - Position;
            // With fTolerance 0.5, an offset of (0.3, 0.2, 0.4) passes if 0.2 is within
            // _cornerReachedHeight.
            return Mathf.Abs(offset.x) <= fTolerance && Mathf.Abs(offset.z) <= fTolerance && Mathf.Abs(offset.y) <= _cornerReachedHeight;
        }

        // True when the rest of the path goes up or down by more than fHeight (a climb is on the way).
        public bool DoPathChangeYPosition(float fHeight)
        {
            float y = Position.y;
            // Only corners not yet passed are checked.
            for (int i = _cornerIndex; i < _corners.Length; i++)
            {
                if (Mathf.Abs(_corners[i].y - y) > fHeight)
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsReached(Vector3 corner, Vector3 position)
        {
            Vector3 offset = corner - position;
            // Flattened so that height is judged apart from horizontal distance.
            offset.y = 0f;
            return offset.magnitude <= _cornerReachedDistance && Mathf.Abs(corner.y - position.y) <= _cornerReachedHeight;
        }

        private int GetAreaAt(Vector3 position)
        {
            NavMeshHit hit;
            if (!NavMesh.SamplePosition(position, out hit, _sampleDistance, NavMesh.AllAreas))
            {
                return -1;
            }

            // The lowest set bit of hit.mask gives the area: a mask of 8 gives area 3.
            for (int area = 0; area < 32; area++)
            {
                if ((hit.mask & (1 << area)) != 0)
                {
                    return area;
                }
            }
            return -1;
        }
    }
}
