/*
 * Tracks whether a pickup's rigidbody is resting on ground and reports when it leaves the ground.
 * Check clears IsGrounded, returns early while the body moves upward, then casts short rays down
 * from the bottom centre and four bottom corners of the collider. The first solid hit sets
 * IsGrounded and snaps the body to the hit height, which makes every later cast return at once.
 * LeftGround compares the state before and after the casts.
 */
using UnityEngine;
using RalleLio;

namespace VALLARIA
{
    public class GroundCheckForWeapon 
    {
        private readonly PickupObject _pickupObject;

        public GroundCheckForWeapon(PickupObject pickupObject)
        {
            _pickupObject = pickupObject;
        }

        /// <summary>
        /// Updated only when Check runs to the end; the early return for upward velocity leaves the
        /// previous value in place.
        /// </summary>
        public bool LeftGround { get; private set; }

        public void Check()
        {
            var wasGrounded = _pickupObject.IsGrounded;

            _pickupObject.IsGrounded = false;

            // A rising pickup counts as not grounded, since IsGrounded was already cleared above.
            if (_pickupObject.Rigidbody.velocity.y > 0f)
            {
                return;
            }

            var startPos = _pickupObject.Collider.bounds.center;
            startPos.y = _pickupObject.Collider.bounds.min.y;
            GroundRayCheck(startPos);

            // Left bottom
            startPos = _pickupObject.Collider.bounds.min;
            GroundRayCheck(startPos);

            // Right bottom
            startPos.x = _pickupObject.Collider.bounds.max.x;
            GroundRayCheck(startPos);

            // Left Top
            startPos.x = _pickupObject.Collider.bounds.min.x;
            startPos.z = _pickupObject.Collider.bounds.max.z;
            GroundRayCheck(startPos);

            // Right Top
            startPos.x = _pickupObject.Collider.bounds.max.x;
            startPos.z = _pickupObject.Collider.bounds.max.z;
            GroundRayCheck(startPos);

            LeftGround = wasGrounded && !_pickupObject.IsGrounded;
        }

        bool GroundRayCheck(Vector3 startPos)
        {
            if (_pickupObject.IsGrounded)
            {
                return true;
            }

            // The ray covers one physics step of fall and is never shorter than 0.1; falling at 20
            // units/s with a 0.02 s step gives 0.4.
            var distance = Mathf.Max(Mathf.Abs(_pickupObject.Rigidbody.velocity.y * Time.fixedDeltaTime), 0.1f);
            // Starting slightly above the collider's bottom lets the ray still hit a surface the
            // collider is touching.
            startPos.y += 0.01f;

            RaycastHit[] hits = Physics.RaycastAll(startPos, Vector3.down, distance,
                1 << LayerMask.NameToLayer("Default"));
            foreach (RaycastHit t in hits)
            {
                // Hits on the pickup's own collider and on triggers are ignored.
                if (t.collider == _pickupObject.Collider || t.collider.isTrigger)
                {
                    continue;
                }

                _pickupObject.IsGrounded = true;

                // Snaps the rigidbody's y to the hit point only when they differ by more than
                // 0.02; it compares the body's position, not the collider's bottom.
                if (Mathf.Abs(_pickupObject.Rigidbody.position.y - t.point.y) > 0.02f)
                {
                    _pickupObject.Rigidbody.position = new Vector3(_pickupObject.Rigidbody.position.x, t.point.y,
                        _pickupObject.Rigidbody.position.z);
                }

                return true;
            }

            return false;
        }
    
    }
}
