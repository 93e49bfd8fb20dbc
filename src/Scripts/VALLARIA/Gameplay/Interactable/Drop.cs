/*
 * Drives a dropped item that hops to rest and can then be picked up. Each time it is enabled it
 * gets a random horizontal speed and an upward speed chosen to reach a set height. When the spawn
 * animation is on, every physics step integrates gravity by hand and moves the Rigidbody with
 * MovePosition. OnCollisionStay flips and damps the vertical speed on ground contacts, reflects it
 * off walls and ends the hop once the rebound is slow enough, while a downward ray places and
 * shrinks a shadow. Interact checks and applies the attached drop behavior, then plays a
 * rise-and-fade animation or an optional effect before deactivating the object.
 */
using System.Collections.Generic;

using UnityEngine;

using NaughtyAttributes;

namespace VALLARIA
{
    public class InteractEntity_Drop : InteractEntity
    {
        private Rigidbody m_rigidbody = null;
        private float m_spawnAnimTimer = 0;
        private float m_pickupAnimTimer = 0;
        /// <summary>
        /// Rebuilt on every OnCollisionStay call, it holds only contact normals whose y lies within
        /// ±0.01, which are treated as walls.
        /// </summary>
        private List<Vector3> m_contactNormals = new List<Vector3>();

        private Vector3 m_spawnAnimStartPos = Vector3.zero;
        private Vector3 m_spawnAnimStartBouncePos = Vector3.zero;
        private Vector3 m_spawnAnimStartShadowScale = Vector3.zero;
        private Vector3 m_spawnAnimMoveDirection = Vector3.zero;
        /// <summary>
        /// Holds the shadow's local position, captured in OnEnable; ShadowPosition adds it to the
        /// world position as a plain offset.
        /// </summary>
        public Vector3 m_shadowBasePos = Vector3.zero;

        private Vector3 m_pickupAnimStartPosition = Vector3.zero;

        [BoxGroup("Drop")]
        [SerializeField] private InteractEntity_DropBehavior m_dropBehavior = null;

        private bool m_canDoPickupAnim = false;
        private bool m_canDoSpawnAnim = true;

        [BoxGroup("Drop Verson")]
        [SerializeField] private float m_velocityAtEachBounceX = 0.9f;
        [BoxGroup("Drop Verson")]
        [SerializeField] private float m_velocityAtEachBounceY = 0.55f;
        [BoxGroup("Drop Verson")]
        [SerializeField] private float m_velocityAtEachBounceZ = 0.9f;
        [BoxGroup("Drop Verson")]
        [SerializeField] private float m_gravity = 40f;
        [BoxGroup("Drop Verson")]
        [SerializeField] private float m_firstHightAbove = 1.30f;
        [BoxGroup("Drop Verson")]
        [SerializeField] private float m_whatVelocityToStopOnBounce = 3;
        [BoxGroup("Drop Verson")]
        [SerializeField] private float m_bounceSpeed = 3f;
        /// <summary>
        /// Height range over which the shadow shrinks from full size down to a tenth.
        /// </summary>
        [BoxGroup("Drop Verson")]
        [SerializeField] private float m_shadowShrinkMaxDistance = 0.9f;

        [BoxGroup("Spawn Anim")]
        [SerializeField] private bool m_hasSpawnAnim = false;
        [BoxGroup("Spawn Anim")]
        [SerializeField, ShowIf("m_hasSpawnAnim")] private Transform m_spawnAnimShadowTransform = null;
        [BoxGroup("Spawn Anim")]
        [SerializeField, ShowIf("m_hasSpawnAnim")] private Vector2 m_spawnAnimMoveDirectionRange = new Vector2(1f, 0.75f);

        [BoxGroup("Pickup Anim")]
        [SerializeField] private bool m_hasPickupAnim = false;
        [BoxGroup("Pickup Anim")]
        [SerializeField, ShowIf("m_hasPickupAnim")] private AnimationCurve m_pickupAnimYCurve = null;
        [BoxGroup("Pickup Anim")]
        [SerializeField, ShowIf("m_hasPickupAnim")] private AnimationCurve m_pickupAnimFadeCurve = null;
        [BoxGroup("Pickup Anim")]
        [SerializeField, ShowIf("m_hasPickupAnim")] private float m_pickupAnimTime = 0.4f;
        [BoxGroup("Pickup Anim")]
        [SerializeField, ShowIf("m_hasPickupAnim")] private float m_pickupAnimYFactor = 0.75f;
        [BoxGroup("Pickup Anim")]
        [SerializeField] private GameObject m_vfx_Pickup = null;

        [BoxGroup("CannotPickup Anim")]
        [SerializeField] private LerpTool _cannotPickupLerpAnimation = null;

        /// <summary>
        /// Current velocity, shared by DoSpawnAnimation (integrates it), OnCollisionStay (bounces
        /// and reflects it), and OnEnable and SetTargetVelocity (set it).
        /// </summary>
        private Vector3 m_directionAndVelocity = Vector3.zero;

        protected override void Awake()
        {
            base.Awake();

            // Get a dropBehavior component
            if (m_dropBehavior == null)
            {
                // This gets components that derive from the specified component type
                m_dropBehavior = GetComponent<InteractEntity_DropBehavior>();
            }

            // Try looking at the children
            if (m_dropBehavior == null)
            {
                m_dropBehavior = GetComponentInChildren<InteractEntity_DropBehavior>();
            }

            // Log an error if we don't have a dropbehavior
            if (m_dropBehavior == null)
            {
                Debug.LogError("[InteractEntity_Drop::Awake] - Failure to find a valid DropBehavior!");
            }
        }

        protected override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Order per physics step: the hop moves the body, the pickup animation advances, then the
        /// shadow follows the new position.
        /// </summary>
        protected void FixedUpdate()
        {
            DoSpawnAnimation();
            DoPickupAnimation();
            ShadowPosition();
        }

        /// <summary>
        /// Uses v = sqrt(2gh) so the first hop peaks m_firstHightAbove above the start; the
        /// defaults give sqrt(2 × 40 × 1.30) = sqrt(104) ≈ 10.2.
        /// </summary>
        private float CalculateStartingVelocity()
        {
            return Mathf.Sqrt(2f * m_gravity * m_firstHightAbove);
        }

        private void DoSpawnAnimation()
        {
            if (!m_canDoSpawnAnim || !m_hasSpawnAnim)
            {
                return;
            }

            // Explicit Euler step: position advances by the current velocity, then gravity lowers
            // the vertical speed for the next step, e.g. by 0.8 per 0.02 s step with gravity 40.
            Vector3 HopYAndVelocity = transform.position;
            HopYAndVelocity.x += m_directionAndVelocity.x * Time.fixedDeltaTime;
            HopYAndVelocity.z += m_directionAndVelocity.z * Time.fixedDeltaTime;
            HopYAndVelocity.y += m_directionAndVelocity.y * Time.fixedDeltaTime;
            m_directionAndVelocity.y -= m_gravity * Time.fixedDeltaTime;

            m_rigidbody.MovePosition(HopYAndVelocity);
        }

        private void DoPickupAnimation()
        {
            if (!m_canDoPickupAnim)
            {
                return;
            }

            // The timer is clamped so the fraction tops out at exactly 1, which ends the
            // animation; with 0.4 s, 0.2 s elapsed gives 0.5.
            m_pickupAnimTimer = Mathf.Min(m_pickupAnimTimer + Time.deltaTime, m_pickupAnimTime);
            float onePercent = m_pickupAnimTimer / m_pickupAnimTime;

            Vector3 pickupAnimHopPosition = _avatar.localPosition;
            // Only the avatar's local height changes: the curve value, scaled by
            // m_pickupAnimYFactor, is added to the recorded start height.
            pickupAnimHopPosition.y = m_pickupAnimStartPosition.y + m_pickupAnimYFactor * m_pickupAnimYCurve.Evaluate(onePercent);
            _avatar.localPosition = pickupAnimHopPosition;

            Color colorFade = _avatarSprite.color;
            // The same alpha is applied to avatar and shadow so both fade together.
            colorFade.a = m_pickupAnimFadeCurve.Evaluate(onePercent);
            _avatarSprite.color = colorFade;
            _shadowSprite.color = colorFade;

            if (onePercent >= 1f)
            {
                PickupAnimationComplete();
            }
        }

        /// <summary>
        /// Deactivating the object stops FixedUpdate and collision callbacks; OnEnable resets the
        /// hop state if it is enabled again.
        /// </summary>
        private void PickupAnimationComplete()
        {
            gameObject.SetActive(false);
        }

        private void ShadowPosition()
        {
            if (m_spawnAnimShadowTransform == null)
            {
                return;
            }

            // The ray starts 0.5 above the drop and reaches 20 units down on the Default layer
            // only; on a miss the shadow is left where it was.
            float distanceToRay = 20f;

            RaycastHit shadowRay = new RaycastHit();
            Vector3 pos = transform.position;
            if (Physics.Raycast(pos + Vector3.up * 0.5f, -Vector3.up, out shadowRay, distanceToRay, 1 << LayerMask.NameToLayer("Default")))
            {
                if (shadowRay.collider == null)
                {
                    return;
                }

                m_spawnAnimShadowTransform.position = m_shadowBasePos + transform.position;
                // Puts the shadow 0.25 above the ground hit, offset by its base local y.
                m_spawnAnimShadowTransform.SetY(m_shadowBasePos.y + shadowRay.point.y + 0.25f);

                // Move the shadow when up and down on the Y axis
                float offsetY = pos.y - (transform.position + m_shadowBasePos).y;
                float distanceToG = Mathf.Max(shadowRay.distance - offsetY, 0);

                // Example: with a shrink distance of 0.9 and distanceToG of 0.45, the factor 0.5
                // gives 0.55 of the start scale; at 0.9 or more the shadow is a tenth of it.
                float normalizedDistanceToG = Mathf.Clamp01(distanceToG / m_shadowShrinkMaxDistance);
                Vector3 shadowLocalScale = m_spawnAnimShadowTransform.localScale;
                shadowLocalScale.x = Mathf.Lerp(m_spawnAnimStartShadowScale.x, m_spawnAnimStartShadowScale.x * 0.1f, normalizedDistanceToG);
                shadowLocalScale.y = Mathf.Lerp(m_spawnAnimStartShadowScale.y, m_spawnAnimStartShadowScale.y * 0.1f, normalizedDistanceToG);
                m_spawnAnimShadowTransform.localScale = shadowLocalScale;

                // Once the hop has ended, the height is set to the fixed world y of base y plus
                // 0.25 rather than following the ground hit.
                if (!m_canDoSpawnAnim)
                {
                    m_spawnAnimShadowTransform.SetY(m_shadowBasePos.y + 0.25f);
                }
            }
        }

        private void OnCollisionStay(Collision _other)
        {
            bool bOnGround = false;
            m_contactNormals.Clear();

            for (int i = 0; i < _other.contacts.Length; ++i)
            {
                Vector3 contactNormal = _other.contacts[i].normal;
                // Requiring downward speed stops a contact that lasts past a bounce from flipping
                // the already upward speed back down.
                if (contactNormal.y > 0.01f && m_directionAndVelocity.y < 0)
                {
                    bOnGround = true;
                }

                if (contactNormal.y <= 0.01f && contactNormal.y >= -0.01f)
                {
                    m_contactNormals.Add(contactNormal);
                }
            }

            if (bOnGround)
            {
                // Reverse the Y vel to go boinkity boink
                m_directionAndVelocity.y = -m_directionAndVelocity.y;
                // Example with defaults: landing at −10.2 rebounds at 5.6 and keeps hopping;
                // landing near −5.6 rebounds at about 3.1; landing near −3.1 gives about 1.7,
                // below 3, which ends the hop.
                m_directionAndVelocity.y *= m_velocityAtEachBounceY;
                m_directionAndVelocity.x *= m_velocityAtEachBounceX;
                m_directionAndVelocity.z *= m_velocityAtEachBounceZ;

                if (m_directionAndVelocity.y < m_whatVelocityToStopOnBounce)
                {
                    // Ends the hop, clears the velocity and snaps the body onto the ground found
                    // by a ray from one unit above; with no hit it stays where it is.
                    m_canDoSpawnAnim = false;
                    m_directionAndVelocity = Vector3.zero;
                    Vector3 newPos = transform.position;
                    float distanceToRay = 20f;
                    RaycastHit collisionRayHit = new RaycastHit();
                    if (Physics.Raycast(newPos + Vector3.up, -Vector3.up, out collisionRayHit, distanceToRay, 1 << LayerMask.NameToLayer("Default")))
                    {
                        if (collisionRayHit.collider != null)
                        {
                            newPos = collisionRayHit.point;
                        }
                    }

                    m_rigidbody.MovePosition(newPos);
                }
            }

            // Velocity is reflected off each wall normal in turn; after a stop the zero velocity
            // stays zero.
            for (int i = 0; i < m_contactNormals.Count; ++i)
            {
                Vector3 movement = m_directionAndVelocity;
                Vector3 direction = Vector3.Reflect(movement, m_contactNormals[i]);
                m_directionAndVelocity = direction;
            }
        }

        /// <summary>
        /// Runs on every enable: rearms the hop, records the shadow's base offset and scale, and
        /// picks a new random launch.
        /// </summary>
        private void OnEnable()
        {
            m_rigidbody = GetComponent<Rigidbody>();
            m_canDoSpawnAnim = true;
            m_spawnAnimTimer = 0;
            m_spawnAnimStartPos = transform.position;
            if (m_spawnAnimShadowTransform != null)
            {
                m_shadowBasePos = m_spawnAnimShadowTransform.localPosition;
                m_spawnAnimStartShadowScale = m_spawnAnimShadowTransform.localScale; 
            }
            // Example: the default range (1, 0.75) gives x in [−1, 1] and z in [−0.75, 0.75], with
            // the computed upward speed as y.
            m_spawnAnimMoveDirection = new Vector3(Random.Range(-m_spawnAnimMoveDirectionRange.x, m_spawnAnimMoveDirectionRange.x),
                                                    CalculateStartingVelocity(),
                                                    Random.Range(-m_spawnAnimMoveDirectionRange.y, m_spawnAnimMoveDirectionRange.y));

            m_directionAndVelocity.x = m_spawnAnimMoveDirection.x;
            m_directionAndVelocity.y = m_spawnAnimMoveDirection.y;
            m_directionAndVelocity.z = m_spawnAnimMoveDirection.z;
        }

        private void OnPickupSuccessfull()
        {
            RCGAudio.instance.PlayOneShot(_onInteractSound);
            EventManager.instance.CallEvents(_onInteractEvents);

            // With the pickup animation, deactivation waits until FixedUpdate finishes it; without
            // it, the effect plays if one is set and the object is disabled at once.
            if (m_hasPickupAnim)
            {
                m_pickupAnimStartPosition = _avatar.localPosition;
                m_canDoPickupAnim = true;
            }
            else
            {
                if (m_vfx_Pickup != null)
                {
                    quaveLia.VfxObject effect = quaveLia.VfxManager.Get.PlayInWorld(m_vfx_Pickup, quaveLia.VfxManager.Flags.None, transform.position, true);
                    RalleLio.SortProxy twoPfiveProxy = effect.Vfx.GetComponentInChildren<RalleLio.SortProxy>();
                    if (twoPfiveProxy != null)
                    {
                        twoPfiveProxy.updateTarget(null);
                    }
                }
                PickupAnimationComplete();
            }
        }

        public override void AttemptAutoInteract(int _playerID)
        {
            base.AttemptAutoInteract(_playerID);

            // The second argument to CanApply is true here and false in Interact.
            bool canPickup = m_dropBehavior.CanApply(_playerID, true);
            if (!canPickup)
            {
                // A refusal only plays the cannot-pickup lerp animation; nothing is applied.
                _cannotPickupLerpAnimation.Begin();
            }
        }

        public override void Interact(int _playerID, out bool _successfulInteract)
        {
            // Stays false unless _canInteract and CanApply both pass; the behavior is applied and
            // pickup feedback starts before base.Interact, which writes the final value of the out
            // flag.
            _successfulInteract = false;
            if (_canInteract && m_dropBehavior.CanApply(_playerID, false))
            {
                _successfulInteract = true;
                m_dropBehavior.Apply(_playerID);

                OnPickupSuccessfull();
                base.Interact(_playerID, out _successfulInteract);
            }
        }

        [ButtonAttribute("Do Spawn Anim")]
        private void DEBUGDoSpawnAnim()
        {
            m_spawnAnimTimer = 0;
        }

        /// <summary>
        /// Replaces the whole velocity, including the launch chosen in OnEnable, so it only takes
        /// effect when called after enabling.
        /// </summary>
        public void SetTargetVelocity(Vector3 _velocity)
        {
            m_directionAndVelocity = _velocity;
        }

        /// <summary>
        /// Affects integration from the next step; a launch speed already computed in OnEnable
        /// keeps the old gravity.
        /// </summary>
        public void SetGravity(float _gravity)
        {
            m_gravity = _gravity;
        }

        /// <summary>
        /// Gates DoSpawnAnimation; when false the hop no longer moves the body.
        /// </summary>
        public void SetHasSpawnAnim(bool _hasSpawnAnim)
        {
            m_hasSpawnAnim = _hasSpawnAnim;
        }
    }
}
