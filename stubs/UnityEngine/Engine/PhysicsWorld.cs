// Stand-in for Unity's physics simulation step (Unity engine): each fixed step moves rigidbodies, pushes dynamic bodies out of
// solid colliders and sends OnTrigger*/OnCollision* (3D) and OnTrigger*2D messages for the overlaps that begin, stay and end.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        internal Collider m_Collider;
        internal ContactPoint[] m_Contacts;

        public Collider collider => m_Collider;
        public GameObject gameObject => m_Collider != null ? m_Collider.gameObject : null;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public ContactPoint[] contacts => m_Contacts;
    }

    internal static class PhysicsWorld
    {
        private static readonly List<Collider> s_Colliders = new List<Collider>();
        private static readonly List<Collider2D> s_Colliders2D = new List<Collider2D>();
        private static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        private static readonly List<Rigidbody2D> s_Bodies2D = new List<Rigidbody2D>();
        private static readonly HashSet<(Collider, Collider)> s_Ignored = new HashSet<(Collider, Collider)>();
        private static readonly int[] s_IgnoredLayers = new int[32];
        private static Dictionary<(Component, Component), bool> s_Touching = new Dictionary<(Component, Component), bool>();
        private static bool s_Hooked;

        internal static void Add(Collider c) { Hook(); s_Colliders.Add(c); }
        internal static void Remove(Collider c) { s_Colliders.Remove(c); }
        internal static void Add(Collider2D c) { Hook(); s_Colliders2D.Add(c); }
        internal static void Remove(Collider2D c) { s_Colliders2D.Remove(c); }
        internal static void Add(Rigidbody r) { Hook(); s_Bodies.Add(r); }
        internal static void Remove(Rigidbody r) { s_Bodies.Remove(r); }
        internal static void Add(Rigidbody2D r) { Hook(); s_Bodies2D.Add(r); }
        internal static void Remove(Rigidbody2D r) { s_Bodies2D.Remove(r); }

        private static void Hook()
        {
            if (s_Hooked)
            {
                return;
            }
            s_Hooked = true;
            PlayerLoopDriver.FixedStep += Step;
            PlayerLoopDriver.SceneReset += () =>
            {
                s_Ignored.Clear();
                s_Touching.Clear();
            };
        }

        internal static void SetIgnored(Collider a, Collider b, bool ignore)
        {
            if (ignore)
            {
                s_Ignored.Add((a, b));
                s_Ignored.Add((b, a));
            }
            else
            {
                s_Ignored.Remove((a, b));
                s_Ignored.Remove((b, a));
            }
        }

        internal static void SetIgnoredLayers(int layer1, int layer2, bool ignore)
        {
            if (ignore)
            {
                s_IgnoredLayers[layer1] |= 1 << layer2;
                s_IgnoredLayers[layer2] |= 1 << layer1;
            }
            else
            {
                s_IgnoredLayers[layer1] &= ~(1 << layer2);
                s_IgnoredLayers[layer2] &= ~(1 << layer1);
            }
        }

        private static bool Ignored(Component a, Component b)
        {
            return (s_IgnoredLayers[a.gameObject.layer] & (1 << b.gameObject.layer)) != 0
                || (a is Collider ca && b is Collider cb && s_Ignored.Contains((ca, cb)));
        }

        internal static bool IsLive(Component c, bool enabled)
        {
            return c != null && enabled && c.gameObject.activeInHierarchy;
        }

        internal static List<Collider> LiveColliders()
        {
            s_Colliders.RemoveAll(c => c == null);
            return s_Colliders.FindAll(c => IsLive(c, c.enabled));
        }

        private static bool IsDynamic(Rigidbody r)
        {
            return r != null && !r.isKinematic;
        }

        private static void Step()
        {
            float dt = Time.fixedDeltaTime;
            s_Bodies.RemoveAll(r => r == null);
            s_Bodies2D.RemoveAll(r => r == null);
            foreach (Rigidbody r in s_Bodies.ToArray())
            {
                r.Integrate(dt);
            }
            foreach (Rigidbody2D r in s_Bodies2D.ToArray())
            {
                r.Integrate(dt);
            }
            List<Collider> live = LiveColliders();
            Resolve(live);
            s_Colliders2D.RemoveAll(c => c == null);
            List<Collider2D> live2D = s_Colliders2D.FindAll(c => IsLive(c, c.enabled));

            // Find this step's touching pairs (true = trigger pair).
            Dictionary<(Component, Component), bool> now = new Dictionary<(Component, Component), bool>();
            Dictionary<(Component, Component), Collision[]> collisions = new Dictionary<(Component, Component), Collision[]>();
            Bounds[] bounds = live.ConvertAll(c => c.bounds).ToArray();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i];
                    Collider b = live[j];
                    Rigidbody ra = a.attachedRigidbody;
                    Rigidbody rb = b.attachedRigidbody;
                    if ((ra == null && rb == null) || ra == rb || Ignored(a, b))
                    {
                        continue;
                    }
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !IsDynamic(ra) && !IsDynamic(rb))
                    {
                        continue;
                    }
                    // Pairs are tested by bounds boxes, with solid pairs counted as touching
                    // within defaultContactOffset of each other; Unity tests the real collider
                    // shapes.
                    if (!Overlap(bounds[i], bounds[j], trigger ? 0f : Physics.defaultContactOffset, 3))
                    {
                        continue;
                    }
                    now[(a, b)] = trigger;
                    if (!trigger)
                    {
                        collisions[(a, b)] = new Collision[] { MakeCollision(a, b, bounds[i], bounds[j]), MakeCollision(b, a, bounds[j], bounds[i]) };
                    }
                }
            }
            for (int i = 0; i < live2D.Count; i++)
            {
                for (int j = i + 1; j < live2D.Count; j++)
                {
                    Collider2D a = live2D[i];
                    Collider2D b = live2D[j];
                    Rigidbody2D ra = a.attachedRigidbody;
                    Rigidbody2D rb = b.attachedRigidbody;
                    // Only 2D pairs with a trigger are found here, so OnCollision*2D is never sent
                    // and 2D bodies are never pushed apart; Unity's 2D physics also reports and
                    // resolves solid 2D contacts.
                    if ((ra == null && rb == null) || ra == rb || !(a.isTrigger || b.isTrigger) || Ignored(a, b))
                    {
                        continue;
                    }
                    if (Overlap(a.bounds, b.bounds, 0f, 2))
                    {
                        now[(a, b)] = true;
                    }
                }
            }

            Dictionary<(Component, Component), bool> before = s_Touching;
            s_Touching = now;
            foreach (KeyValuePair<(Component, Component), bool> pair in now)
            {
                string phase = before.ContainsKey(pair.Key) ? "Stay" : "Enter";
                Dispatch(pair.Key.Item1, pair.Key.Item2, pair.Value, phase, collisions);
            }
            foreach (KeyValuePair<(Component, Component), bool> pair in before)
            {
                Component a = pair.Key.Item1;
                Component b = pair.Key.Item2;
                if (!now.ContainsKey(pair.Key) && a != null && b != null && a.gameObject.activeInHierarchy && b.gameObject.activeInHierarchy)
                {
                    Dispatch(a, b, pair.Value, "Exit", collisions);
                }
            }
        }

        private static void Dispatch(Component a, Component b, bool trigger, string phase, Dictionary<(Component, Component), Collision[]> collisions)
        {
            if (a is Collider2D a2 && b is Collider2D b2)
            {
                Send(a2, a2.attachedRigidbody, "OnTrigger" + phase + "2D", b2);
                Send(b2, b2.attachedRigidbody, "OnTrigger" + phase + "2D", a2);
                return;
            }
            Collider ca = (Collider)a;
            Collider cb = (Collider)b;
            if (trigger)
            {
                Send(ca, ca.attachedRigidbody, "OnTrigger" + phase, cb);
                Send(cb, cb.attachedRigidbody, "OnTrigger" + phase, ca);
                return;
            }
            if (!collisions.TryGetValue((ca, cb), out Collision[] pair))
            {
                // The pair ended: the last contact is rebuilt from the current bounds.
                pair = new Collision[] { MakeCollision(ca, cb, ca.bounds, cb.bounds), MakeCollision(cb, ca, cb.bounds, ca.bounds) };
            }
            Send(ca, ca.attachedRigidbody, "OnCollision" + phase, pair[0]);
            Send(cb, cb.attachedRigidbody, "OnCollision" + phase, pair[1]);
        }

        // Unity sends to the collider's object and, when different, to its rigidbody's object.
        private static void Send(Component self, Component body, string message, object arg)
        {
            if (self == null)
            {
                return;
            }
            GameObject go = self.gameObject;
            EngineMessages.Send(go, message, arg);
            if (body != null && body.gameObject != go)
            {
                EngineMessages.Send(body.gameObject, message, arg);
            }
        }

        private static Collision MakeCollision(Collider self, Collider other, Bounds a, Bounds b)
        {
            Vector3 normal = Vector3.zero;
            float best = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float depth = Depth(a, b, i);
                if (depth < best)
                {
                    best = depth;
                    normal = EngineMath.Axis(i, EngineMath.Get(a.center, i) >= EngineMath.Get(b.center, i) ? 1f : -1f);
                }
            }
            // Each collision gets one contact at the middle of the two boxes' overlap, with its
            // normal along the axis of least depth; Unity reports contact points taken from the
            // actual shapes.
            Vector3 point = (EngineMath.Max(a.min, b.min) + EngineMath.Min(a.max, b.max)) * 0.5f;
            Collision collision = new Collision();
            collision.m_Collider = other;
            ContactPoint contact = new ContactPoint();
            contact.point = point;
            contact.normal = normal;
            collision.m_Contacts = new ContactPoint[] { contact };
            return collision;
        }

        // How far a must move along the axis to get out of b (the nearer way out); <= 0 when they do not overlap.
        private static float Depth(Bounds a, Bounds b, int axis)
        {
            return Mathf.Min(EngineMath.Get(a.max, axis) - EngineMath.Get(b.min, axis), EngineMath.Get(b.max, axis) - EngineMath.Get(a.min, axis));
        }

        private static bool Overlap(Bounds a, Bounds b, float margin, int axes)
        {
            for (int i = 0; i < axes; i++)
            {
                if (EngineMath.Get(a.min, i) > EngineMath.Get(b.max, i) + margin || EngineMath.Get(b.min, i) > EngineMath.Get(a.max, i) + margin)
                {
                    return false;
                }
            }
            return true;
        }

        // Pushes each dynamic body out of the solid colliders it sinks into, along the shallowest free axis.
        private static void Resolve(List<Collider> live)
        {
            foreach (Collider a in live)
            {
                Rigidbody ra = a.attachedRigidbody;
                if (a.isTrigger || !IsDynamic(ra))
                {
                    continue;
                }
                foreach (Collider b in live)
                {
                    Rigidbody rb = b.attachedRigidbody;
                    if (b.isTrigger || rb == ra || Ignored(a, b))
                    {
                        continue;
                    }
                    Bounds ba = a.bounds;
                    Bounds bb = b.bounds;
                    int axis = -1;
                    float best = float.PositiveInfinity;
                    bool overlapping = true;
                    for (int i = 0; i < 3; i++)
                    {
                        float depth = Depth(ba, bb, i);
                        if (depth <= 0f)
                        {
                            overlapping = false;
                            break;
                        }
                        if (depth < best && !ra.IsFrozen(i))
                        {
                            best = depth;
                            axis = i;
                        }
                    }
                    if (!overlapping || axis < 0)
                    {
                        continue;
                    }
                    float sign = EngineMath.Get(ba.center, axis) >= EngineMath.Get(bb.center, axis) ? 1f : -1f;
                    float share = IsDynamic(rb) ? 0.5f : 1f;
                    // The body is moved straight out along one axis, and only its velocity into
                    // the other collider is zeroed, with no bounce or friction; Unity's solver
                    // also applies the physic materials' bounciness and friction and handles
                    // rotation.
                    ra.transform.position = ra.transform.position + EngineMath.Axis(axis, sign * best * share);
                    if (EngineMath.Get(ra.velocity, axis) * sign < 0f)
                    {
                        ra.velocity = EngineMath.With(ra.velocity, axis, 0f);
                    }
                }
            }
        }
    }
}
