// Stand-in for UnityEngine.Collider and its shapes (Unity engine): world bounds from the transform and the shape's center/size,
// enabled, isTrigger and attachedRigidbody; registered with the physics step while attached.
namespace UnityEngine
{
    /// <summary>
    /// Each bounds read recomputes the world box from the transform's current position, rotation
    /// and scale. Box and mesh shapes use the eight corners of their local box, and a sphere scales
    /// its radius by the largest absolute scale axis. Attaching registers the collider with
    /// PhysicsWorld, and detaching removes it. In this stub the enabled flag changes neither the
    /// bounds nor that registration. 2D shapes go through the same 3D box, so their local box has
    /// zero depth.
    /// </summary>
    public class Collider : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public bool isTrigger { get; set; }
        public PhysicMaterial material { get; set; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public Bounds bounds => ComputeBounds();

        internal virtual Bounds ComputeBounds()
        {
            return Box(transform, Vector3.zero, Vector3.zero);
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            return EngineMath.Clamp(bounds, position);
        }

        internal override void OnAttached()
        {
            PhysicsWorld.Add(this);
        }

        internal override void OnDetached()
        {
            PhysicsWorld.Remove(this);
        }

        // Axis-aligned box around a local box (center, size) seen through the transform (position, rotation, scale).
        internal static Bounds Box(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 half = size * 0.5f;
            Vector3 min = Vector3.one * float.PositiveInfinity;
            Vector3 max = Vector3.one * float.NegativeInfinity;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                Vector3 p = t.TransformPoint(center + corner);
                min = EngineMath.Min(min, p);
                max = EngineMath.Max(max, p);
            }
            return EngineMath.FromMinMax(min, max);
        }
    }

    public class PhysicMaterial : Object
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds ComputeBounds()
        {
            return Box(transform, center, size);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Bounds ComputeBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
        }
    }

    // No mesh data: the shape is Unity's unit cube seen through the transform.
    public class MeshCollider : Collider
    {
        internal override Bounds ComputeBounds()
        {
            return Box(transform, Vector3.zero, Vector3.one);
        }
    }

    public class Collider2D : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        public Bounds bounds => ComputeBounds();

        internal virtual Bounds ComputeBounds()
        {
            return Collider.Box(transform, offset, Vector3.zero);
        }

        internal override void OnAttached()
        {
            PhysicsWorld.Add(this);
        }

        internal override void OnDetached()
        {
            PhysicsWorld.Remove(this);
        }

        internal Bounds PointsBounds(Vector2[] points)
        {
            if (points == null || points.Length == 0)
            {
                return Collider.Box(transform, offset, Vector3.zero);
            }
            Vector3 min = transform.TransformPoint(points[0] + offset);
            Vector3 max = min;
            foreach (Vector2 p in points)
            {
                Vector3 w = transform.TransformPoint(p + offset);
                min = EngineMath.Min(min, w);
                max = EngineMath.Max(max, w);
            }
            return EngineMath.FromMinMax(min, max);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Bounds ComputeBounds()
        {
            return Collider.Box(transform, offset, size);
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = new Vector2[0];

        internal override Bounds ComputeBounds()
        {
            return PointsBounds(points);
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = new Vector2[] { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        internal override Bounds ComputeBounds()
        {
            return PointsBounds(points);
        }
    }
}
