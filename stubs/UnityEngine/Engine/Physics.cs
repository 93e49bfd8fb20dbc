// Stand-in for UnityEngine.Physics (Unity engine): ray, line and box casts tested against collider bounds and layer masks.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static float defaultContactOffset { get; set; } = 0.01f;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(Cast(origin, Vector3.zero, direction, maxDistance, layerMask, queryTriggerInteraction, null), out hitInfo);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, Vector3.zero, direction, maxDistance, layerMask, queryTriggerInteraction, null).ToArray();
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(Cast(origin, Vector3.zero, direction, maxDistance, layerMask, queryTriggerInteraction, null), results);
        }

        /// <summary>
        /// The orientation argument is ignored here, so the swept box always stays axis-aligned;
        /// Unity rotates the box by orientation before casting.
        /// </summary>
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(Cast(center, halfExtents, direction, maxDistance, layerMask, queryTriggerInteraction, null), out hitInfo);
        }

        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(Cast(center, halfExtents, direction, maxDistance, layerMask, queryTriggerInteraction, null), results);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Linecast(start, end, out RaycastHit _, layerMask, queryTriggerInteraction);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 d = end - start;
            return First(Cast(start, Vector3.zero, d, d.magnitude, layerMask, queryTriggerInteraction, null), out hitInfo);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            PhysicsWorld.SetIgnored(collider1, collider2, ignore);
        }

        // The layer collision matrix (all layers collide until told otherwise); the host or a test sets the game's.
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            PhysicsWorld.SetIgnoredLayers(layer1, layer2, ignore);
        }

        // Sweeps a box (half extents, zero for a ray) from origin along direction; colliders the start is already inside are not hit, as in Unity.
        internal static List<RaycastHit> Cast(Vector3 origin, Vector3 half, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction query, Rigidbody skip)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            float length = direction.magnitude;
            if (length < 1e-6f)
            {
                return hits;
            }
            Vector3 dir = direction / length;
            // UseGlobal always counts as hitting triggers in this stub; Unity reads
            // Physics.queriesHitTriggers for UseGlobal, which is true by default but can be turned
            // off.
            bool hitTriggers = query != QueryTriggerInteraction.Ignore;
            foreach (Collider c in PhysicsWorld.LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !hitTriggers))
                {
                    continue;
                }
                if (skip != null && c.attachedRigidbody == skip)
                {
                    continue;
                }
                // Every collider is tested as its axis-aligned bounds, so spheres, capsules and
                // meshes are hit as boxes; Unity tests the collider's real shape.
                Bounds b = c.bounds;
                if (RayBox(origin, dir, b.min - half, b.max + half, maxDistance, out float t, out Vector3 n))
                {
                    RaycastHit hit = new RaycastHit();
                    hit.m_Collider = c;
                    hit.distance = t;
                    hit.normal = n;
                    hit.point = EngineMath.Clamp(b, origin + dir * t);
                    hits.Add(hit);
                }
            }
            // Hits come back sorted nearest first, so RaycastAll and the NonAlloc calls keep the
            // nearest ones when results is short; Unity gives no order for these results.
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        // Slab test of a ray against an axis-aligned box; the entry distance and face normal.
        private static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float maxDistance, out float t, out Vector3 normal)
        {
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float oi = EngineMath.Get(o, i);
                float di = EngineMath.Get(d, i);
                float lo = EngineMath.Get(min, i);
                float hi = EngineMath.Get(max, i);
                if (Mathf.Abs(di) < 1e-8f)
                {
                    if (oi < lo || oi > hi)
                    {
                        t = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - oi) / di;
                float t2 = (hi - oi) / di;
                if (t1 > t2)
                {
                    float s = t1;
                    t1 = t2;
                    t2 = s;
                }
                if (t1 > enter)
                {
                    enter = t1;
                    normal = EngineMath.Axis(i, di > 0f ? -1f : 1f);
                }
                exit = Mathf.Min(exit, t2);
            }
            t = enter;
            return enter >= 0f && enter <= exit && enter <= maxDistance;
        }

        private static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        private static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int n = Mathf.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++)
            {
                results[i] = hits[i];
            }
            return n;
        }
    }
}
