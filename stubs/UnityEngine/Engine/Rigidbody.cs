// Stand-in for UnityEngine.Rigidbody and Rigidbody2D (Unity engine): velocity, gravity, forces and MovePosition integrated each
// fixed step; isKinematic bodies only move when told to, constraints freeze position axes.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        [NonSerialized] private Vector3 m_Velocity;
        [NonSerialized] private bool m_HasTarget;
        [NonSerialized] private Vector3 m_Target;

        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }

        public Vector3 velocity
        {
            get => m_Velocity;
            set => m_Velocity = value;
        }

        public Vector3 position
        {
            get => transform.position;
            // Setting position moves the transform at once; Unity applies a Rigidbody.position
            // change to the transform only after the next physics step.
            set => transform.position = value;
        }

        public void MovePosition(Vector3 position)
        {
            m_Target = position;
            m_HasTarget = true;
        }

        // Mass is Unity's default of 1 (nothing in the game sets it). A kinematic body takes no forces.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            bool overTime = mode == ForceMode.Force || mode == ForceMode.Acceleration;
            m_Velocity += overTime ? force * Time.fixedDeltaTime : force;
        }

        // Casts the body's colliders along direction, ignoring its own.
        public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (!c.enabled || c.isTrigger || c.attachedRigidbody != this)
                {
                    continue;
                }
                Bounds b = c.bounds;
                var hits = Physics.Cast(b.center, b.extents, direction, maxDistance, Physics.DefaultRaycastLayers, queryTriggerInteraction, this);
                if (hits.Count > 0 && (!found || hits[0].distance < hitInfo.distance))
                {
                    hitInfo = hits[0];
                    found = true;
                }
            }
            return found;
        }

        internal bool IsFrozen(int axis)
        {
            return ((int)constraints & (2 << axis)) != 0;
        }

        internal void Integrate(float dt)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            if (m_HasTarget)
            {
                m_HasTarget = false;
                transform.position = m_Target;
            }
            if (isKinematic)
            {
                return;
            }
            if (useGravity)
            {
                m_Velocity += Physics.gravity * dt;
            }
            // Rotation is not simulated, so the FreezeRotation flags have no effect here; only the
            // position flags zero the matching velocity component, while Unity also locks the
            // body's rotation on those axes.
            for (int i = 0; i < 3; i++)
            {
                if (IsFrozen(i))
                {
                    m_Velocity = EngineMath.With(m_Velocity, i, 0f);
                }
            }
            transform.position = transform.position + m_Velocity * dt;
        }

        internal override void OnAttached()
        {
            PhysicsWorld.Add(this);
        }

        internal override void OnDetached()
        {
            PhysicsWorld.Remove(this);
        }
    }

    // No gravity: nothing in the game sets a 2D body's gravity or type, so it moves by its velocity only.
    public class Rigidbody2D : Component
    {
        [NonSerialized] private bool m_HasTarget;
        [NonSerialized] private Vector2 m_Target;

        [field: NonSerialized] public Vector2 velocity { get; set; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void MovePosition(Vector2 position)
        {
            m_Target = position;
            m_HasTarget = true;
        }

        internal void Integrate(float dt)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            if (m_HasTarget)
            {
                m_HasTarget = false;
                position = m_Target;
            }
            position = position + velocity * dt;
        }

        internal override void OnAttached()
        {
            PhysicsWorld.Add(this);
        }

        internal override void OnDetached()
        {
            PhysicsWorld.Remove(this);
        }
    }
}
