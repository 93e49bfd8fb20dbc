// Stand-in for the Unity player loop (Unity engine): PlayerLoopDriver, Time, the messages found by reflection
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit), coroutines,
// yield instructions, Invoke and deferred Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoopDriver
    {
        public static event Action FixedStep;
        public static event Action FrameUpdate;
        public static event Action SceneReset;

        public static bool QuitRequested { get; internal set; }

        // Runs every [RuntimeInitializeOnLoadMethod] static method of the loaded assemblies that use the engine.
        public static void Boot()
        {
            // Each method found is called here in discovery order. The attribute's load type is
            // never read, whereas Unity runs these methods in separate phases set by that load
            // type, such as before or after the first scene loads.
            foreach (MethodInfo m in Loop.InitMethods())
                Loop.Call(null, m, null);
        }

        // A prefab for the host and tests: a GameObject outside every scene that is never awoken, updated or found
        // (activeInHierarchy is false, as for a Unity prefab asset). Parent children to it before adding their
        // components; Instantiate makes live copies.
        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name, typeof(Transform), true);
            go.m_IsAsset = true;
            go.m_SceneHandle = SceneManager.AssetHandle;
            Loop.Objects.Add(go);
            Loop.Attach(go.transform);
            return go;
        }

        // Runs whole frames; stops early after the frame in which Application.Quit was called.
        public static void Tick(int frames = 1)
        {
            for (int i = 0; i < frames && !QuitRequested; i++)
                Loop.Frame();
        }

        // Destroys everything and brings time, scenes, PlayerPrefs and Resources back to a fresh start (tests).
        public static void Reset()
        {
            Loop.ResetAll();
            QuitRequested = false;
            Raise(SceneReset);
        }

        internal static void RaiseFixedStep()
        {
            Raise(FixedStep);
        }

        internal static void RaiseFrameUpdate()
        {
            Raise(FrameUpdate);
        }

        static void Raise(Action e)
        {
            if (e == null)
                return;
            foreach (Action a in e.GetInvocationList())
            {
                try
                {
                    a();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Each simulated frame advances unscaled time by exactly this step, and scaled time by
        /// this step times timeScale. Unity instead measures the real time that passed between
        /// frames, so deltaTime here is the same for every frame, whatever the wall clock does.
        /// </summary>
        internal const double FrameStep = 1.0 / 60.0;
        internal static double s_Time;
        internal static double s_UnscaledTime;
        internal static double s_FixedTime;
        internal static double s_LevelLoadTime;
        internal static float s_DeltaTime;
        internal static float s_UnscaledDeltaTime;
        internal static bool s_InFixed;
        static float s_TimeScale = 1f;

        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_DeltaTime;

        public static float unscaledDeltaTime => s_UnscaledDeltaTime;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        public static float time => (float)(s_InFixed ? s_FixedTime : s_Time);

        public static float timeSinceLevelLoad => (float)(s_Time - s_LevelLoadTime);

        /// <summary>
        /// Returns the simulated unscaled time, which grows only by the fixed frame step inside
        /// Tick and stays still between calls. Unity reads a real clock here, which keeps moving
        /// even when no frame runs.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_UnscaledTime;

        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = s_FixedTime = s_LevelLoadTime = 0;
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            s_InFixed = false;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal bool m_Done;
        internal WaitKind m_Wait;
        internal int m_Frame;
        internal int m_Stamp;
        internal double m_Until;
        internal object m_WaitFor;
        internal Coroutine m_Nested;
        internal List<Coroutine> m_Waiters;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_Seconds;
        double m_Until = -1;

        public WaitForSecondsRealtime(float time)
        {
            m_Seconds = time;
        }

        public override bool keepWaiting
        {
            get
            {
                // The deadline is measured against the simulated unscaled clock, so the wait ends
                // only after enough Tick frames have run. Unity measures real elapsed time, where
                // the wait would also end with no frames stepped by hand.
                if (m_Until < 0)
                    m_Until = Time.s_UnscaledTime + m_Seconds;
                if (Time.s_UnscaledTime < m_Until)
                    return true;
                m_Until = -1;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitWhile(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting => m_Predicate();
    }

    internal enum WaitKind
    {
        None,
        NextFrame,
        Seconds,
        Fixed,
        EndOfFrame,
        Async,
        Routine
    }

    internal sealed class InvokeCall
    {
        public MonoBehaviour Owner;
        public string Method;
        public double Due;
        public bool Cancelled;
    }

    // The messages of one script type, found once by reflection (any access level, inherited included).
    internal sealed class Messages
    {
        static readonly Dictionary<Type, Messages> s_Cache = new Dictionary<Type, Messages>();

        public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;

        public static Messages Of(Type type)
        {
            Messages m;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(type, out m))
                    return m;
            }
            m = new Messages
            {
                Awake = FindByName(type, "Awake", null),
                OnEnable = FindByName(type, "OnEnable", null),
                Start = FindByName(type, "Start", null),
                FixedUpdate = FindByName(type, "FixedUpdate", null),
                Update = FindByName(type, "Update", null),
                LateUpdate = FindByName(type, "LateUpdate", null),
                OnDisable = FindByName(type, "OnDisable", null),
                OnDestroy = FindByName(type, "OnDestroy", null),
                OnApplicationQuit = FindByName(type, "OnApplicationQuit", null)
            };
            lock (s_Cache)
                s_Cache[type] = m;
            return m;
        }

        // A method with no parameter, or one parameter that takes the value when a value is given.
        internal static MethodInfo FindByName(Type type, string name, object value)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                MethodInfo found = null;
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                        continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 && found == null)
                        found = m;
                    else if (ps.Length == 1 && value != null && ps[0].ParameterType.IsInstanceOfType(value))
                        found = m;
                }
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    internal static class Loop
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> PendingStart = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Routines = new List<Coroutine>();
        internal static readonly List<InvokeCall> Invokes = new List<InvokeCall>();
        static readonly List<KeyValuePair<Object, double>> s_PendingDestroy = new List<KeyValuePair<Object, double>>();
        internal static bool InFrame;
        static int s_Stamp;
        static bool s_QuitSent;

        // ---- messages ----

        internal static object Call(object target, MethodInfo m, object[] args, bool startCoroutine = true)
        {
            if (m == null)
                return null;
            try
            {
                object r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
                MonoBehaviour mb = target as MonoBehaviour;
                if (startCoroutine && r is IEnumerator && mb != null && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
                    StartRoutine(mb, (IEnumerator)r, null);
                return r;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex, target as Object);
                return null;
            }
        }

        internal static void Attach(Component c)
        {
            if (c is MonoBehaviour)
                Behaviours.Add((MonoBehaviour)c);
            c.OnAttached();
        }

        // Awake once, then OnEnable if the behaviour is enabled, as Unity does when an object becomes active.
        internal static void Activate(Component c)
        {
            if (c.m_Destroyed)
                return;
            MonoBehaviour mb = c as MonoBehaviour;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                if (mb != null)
                {
                    PendingStart.Add(mb);
                    Call(mb, Messages.Of(mb.GetType()).Awake, null);
                }
            }
            Behaviour b = c as Behaviour;
            if (b == null || c.m_Destroyed || !b.m_Enabled || b.m_EnabledState || !c.m_GameObject.activeInHierarchy)
                return;
            b.m_EnabledState = true;
            if (mb != null)
                Call(mb, Messages.Of(mb.GetType()).OnEnable, null);
        }

        internal static void Deactivate(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null || !b.m_EnabledState)
                return;
            b.m_EnabledState = false;
            if (b is MonoBehaviour)
                Call(b, Messages.Of(b.GetType()).OnDisable, null);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.m_Destroyed || !b.m_Awoken)
                return;
            if (b.m_Enabled)
                Activate(b);
            else
                Deactivate(b);
        }

        // Applies a change (SetActive, SetParent) and sends OnEnable/OnDisable to the objects whose activeInHierarchy moved.
        internal static void ChangeActivation(GameObject root, Action change)
        {
            List<GameObject> tree = new List<GameObject>();
            Subtree(root, tree);
            bool[] before = new bool[tree.Count];
            for (int i = 0; i < tree.Count; i++)
                before[i] = tree[i].activeInHierarchy;
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                GameObject go = tree[i];
                bool now = go.activeInHierarchy;
                if (now == before[i] || go.m_Destroyed)
                    continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (now && go.activeInHierarchy)
                        Activate(c);
                    else if (!now)
                    {
                        Deactivate(c);
                        if (c is MonoBehaviour)
                            StopAllRoutines((MonoBehaviour)c);
                    }
                }
            }
        }

        static void Subtree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.m_Children)
                Subtree(child.m_GameObject, into);
        }

        internal static void AwakeAsset(Object asset)
        {
            Messages m = Messages.Of(asset.GetType());
            Call(asset, m.Awake, null);
            Call(asset, m.OnEnable, null);
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float t)
        {
            s_PendingDestroy.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed || obj.m_Destroying)
                return;
            if (obj is GameObject)
            {
                DestroyGameObject((GameObject)obj);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component)
            {
                Component c = (Component)obj;
                c.m_Destroying = true;
                Deactivate(c);
                DestroyComponent(c);
                c.m_GameObject.m_Components.Remove(c);
            }
            else
            {
                obj.m_Destroying = true;
                if (obj is ScriptableObject)
                {
                    Call(obj, Messages.Of(obj.GetType()).OnDisable, null);
                    Call(obj, Messages.Of(obj.GetType()).OnDestroy, null);
                }
                obj.m_Destroyed = true;
            }
        }

        static void DestroyGameObject(GameObject root)
        {
            List<GameObject> tree = new List<GameObject>();
            Subtree(root, tree);
            foreach (GameObject go in tree)
                go.m_Destroying = true;
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_Components.ToArray())
                    Deactivate(c);
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_Components.ToArray())
                    DestroyComponent(c);
                go.m_Destroyed = true;
            }
            Transform t = root.transform;
            if ((object)t.m_Parent != null)
                t.m_Parent.m_Children.Remove(t);
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed)
                return;
            c.m_Destroying = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (c.m_Awoken)
                    Call(mb, Messages.Of(mb.GetType()).OnDestroy, null);
                StopAllRoutines(mb);
                foreach (InvokeCall call in Invokes)
                {
                    if (call.Owner == mb)
                        call.Cancelled = true;
                }
            }
            c.OnDetached();
            c.m_Destroyed = true;
        }

        static void ProcessDestroys()
        {
            for (int pass = 0; pass < 8 && s_PendingDestroy.Count > 0; pass++)
            {
                List<Object> due = new List<Object>();
                for (int i = s_PendingDestroy.Count - 1; i >= 0; i--)
                {
                    if (s_PendingDestroy[i].Value <= Time.s_Time + 1e-9)
                    {
                        due.Add(s_PendingDestroy[i].Key);
                        s_PendingDestroy.RemoveAt(i);
                    }
                }
                if (due.Count == 0)
                    break;
                for (int i = due.Count - 1; i >= 0; i--)
                    DestroyNow(due[i]);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            Routines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                bool more;
                try
                {
                    more = co.m_Routine.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex, co.m_Owner);
                    more = false;
                }
                if (co.m_Done)
                    return;
                if (!more)
                {
                    Finish(co);
                    return;
                }
                object y = co.m_Routine.Current;
                co.m_Frame = Time.frameCount;
                co.m_Stamp = s_Stamp;
                co.m_WaitFor = null;
                if (y is WaitForSeconds)
                {
                    co.m_Wait = WaitKind.Seconds;
                    co.m_Until = Time.s_Time + ((WaitForSeconds)y).m_Seconds;
                }
                else if (y is WaitForFixedUpdate)
                    co.m_Wait = WaitKind.Fixed;
                else if (y is WaitForEndOfFrame)
                    co.m_Wait = WaitKind.EndOfFrame;
                else if (y is AsyncOperation && !((AsyncOperation)y).isDone)
                {
                    co.m_Wait = WaitKind.Async;
                    co.m_WaitFor = y;
                }
                else if (y is Coroutine || y is IEnumerator)
                {
                    Coroutine child = y as Coroutine;
                    if (child == null)
                    {
                        child = StartRoutine(co.m_Owner, (IEnumerator)y, null);
                        co.m_Nested = child;
                    }
                    if (child.m_Done)
                        continue;
                    co.m_Wait = WaitKind.Routine;
                    co.m_WaitFor = child;
                    if (child.m_Waiters == null)
                        child.m_Waiters = new List<Coroutine>();
                    child.m_Waiters.Add(co);
                }
                else
                    co.m_Wait = WaitKind.NextFrame;
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            List<Coroutine> waiters = co.m_Waiters;
            co.m_Waiters = null;
            if (waiters == null)
                return;
            foreach (Coroutine w in waiters)
            {
                if (!w.m_Done && w.m_WaitFor == co)
                {
                    w.m_Wait = WaitKind.None;
                    w.m_Nested = null;
                    Step(w);
                }
            }
        }

        internal static void StopRoutine(Coroutine co)
        {
            if (co.m_Done)
                return;
            co.m_Done = true;
            if (co.m_Nested != null)
                StopRoutine(co.m_Nested);
        }

        internal static void StopAllRoutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in Routines)
            {
                if (co.m_Owner == owner)
                    co.m_Done = true;
            }
        }

        static void RunRoutines(WaitKind a, WaitKind b, WaitKind c)
        {
            int stamp = ++s_Stamp;
            Coroutine[] list = Routines.ToArray();
            foreach (Coroutine co in list)
            {
                if (co.m_Done || (co.m_Wait != a && co.m_Wait != b && co.m_Wait != c))
                    continue;
                bool ready;
                switch (co.m_Wait)
                {
                    case WaitKind.NextFrame:
                        ready = co.m_Frame < Time.frameCount;
                        break;
                    case WaitKind.Seconds:
                        ready = co.m_Frame < Time.frameCount && Time.s_Time + 1e-9 >= co.m_Until;
                        break;
                    case WaitKind.Async:
                        ready = ((AsyncOperation)co.m_WaitFor).isDone;
                        break;
                    default:
                        ready = co.m_Stamp < stamp;
                        break;
                }
                if (ready)
                {
                    co.m_Wait = WaitKind.None;
                    Step(co);
                }
            }
        }

        static void RunInvokes()
        {
            foreach (InvokeCall call in Invokes.ToArray())
            {
                if (call.Cancelled || call.Due > Time.s_Time + 1e-9)
                    continue;
                call.Cancelled = true;
                if (call.Owner.m_Destroyed)
                    continue;
                Call(call.Owner, Messages.FindByName(call.Owner.GetType(), call.Method, null), null);
            }
            Invokes.RemoveAll(c => c.Cancelled);
        }

        // ---- the frame ----

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in PendingStart.ToArray())
            {
                if (mb.m_Destroyed || mb.m_Started || !mb.m_EnabledState)
                    continue;
                mb.m_Started = true;
                Call(mb, Messages.Of(mb.GetType()).Start, null);
            }
            PendingStart.RemoveAll(mb => mb.m_Started || mb.m_Destroyed);
        }

        static void RunMessage(Func<Messages, MethodInfo> pick)
        {
            int n = Behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour mb = Behaviours[i];
                if (mb.m_Destroyed || !mb.m_Started || !mb.m_EnabledState)
                    continue;
                MethodInfo m = pick(Messages.Of(mb.GetType()));
                if (m != null)
                    Call(mb, m, null);
            }
        }

        internal static void Frame()
        {
            InFrame = true;
            try
            {
                Time.frameCount++;
                Time.s_UnscaledDeltaTime = (float)Time.FrameStep;
                Time.s_UnscaledTime += Time.FrameStep;
                Time.s_DeltaTime = (float)(Time.FrameStep * Time.timeScale);
                Time.s_Time += Time.FrameStep * Time.timeScale;

                SceneManager.ProcessOperations(false);
                RunStarts();
                while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-6 && Time.fixedDeltaTime > 0f)
                {
                    Time.s_FixedTime += Time.fixedDeltaTime;
                    Time.s_InFixed = true;
                    try
                    {
                        RunMessage(m => m.FixedUpdate);
                        PlayerLoopDriver.RaiseFixedStep();
                        RunRoutines(WaitKind.Fixed, WaitKind.Fixed, WaitKind.Fixed);
                    }
                    finally
                    {
                        Time.s_InFixed = false;
                    }
                }
                RunStarts();
                RunMessage(m => m.Update);
                RunRoutines(WaitKind.NextFrame, WaitKind.Seconds, WaitKind.Async);
                RunInvokes();
                PlayerLoopDriver.RaiseFrameUpdate();
                RunMessage(m => m.LateUpdate);
                RunRoutines(WaitKind.EndOfFrame, WaitKind.EndOfFrame, WaitKind.EndOfFrame);
                ProcessDestroys();
                SceneManager.ProcessOperations(true);
                Compact();
            }
            finally
            {
                InFrame = false;
            }
        }

        static void Compact()
        {
            Objects.RemoveAll(go => go.m_Destroyed);
            Behaviours.RemoveAll(mb => mb.m_Destroyed);
            Routines.RemoveAll(co => co.m_Done);
        }

        internal static void SendQuit()
        {
            if (s_QuitSent)
                return;
            s_QuitSent = true;
            foreach (MonoBehaviour mb in Behaviours.ToArray())
            {
                if (!mb.m_Destroyed && mb.m_Awoken)
                    Call(mb, Messages.Of(mb.GetType()).OnApplicationQuit, null);
            }
        }

        internal static void ResetAll()
        {
            InFrame = false;
            foreach (GameObject go in Objects.ToArray())
            {
                if (!go.m_Destroyed && (object)go.transform.m_Parent == null)
                    DestroyNow(go);
            }
            Objects.Clear();
            Behaviours.Clear();
            PendingStart.Clear();
            Routines.Clear();
            Invokes.Clear();
            s_PendingDestroy.Clear();
            s_QuitSent = false;
            Time.Reset();
            SceneManager.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
        }

        // ---- reflection over the loaded assemblies ----

        static List<Assembly> EngineAssemblies()
        {
            Assembly stubs = typeof(Object).Assembly;
            List<Assembly> result = new List<Assembly>();
            HashSet<string> seen = new HashSet<string>();
            Queue<Assembly> queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            while (queue.Count > 0)
            {
                Assembly a = queue.Dequeue();
                if (a.IsDynamic || !seen.Add(a.FullName))
                    continue;
                bool uses = a == stubs;
                foreach (AssemblyName n in a.GetReferencedAssemblies())
                {
                    if (n.Name == stubs.GetName().Name)
                        uses = true;
                    if (IsSystemName(n.Name) || seen.Contains(n.FullName))
                        continue;
                    try
                    {
                        queue.Enqueue(Assembly.Load(n));
                    }
                    catch (Exception)
                    {
                    }
                }
                if (uses)
                    result.Add(a);
            }
            return result;
        }

        static bool IsSystemName(string n)
        {
            return n == "mscorlib" || n == "netstandard" || n == "System" || n.StartsWith("System.") || n.StartsWith("Microsoft.")
                || n.StartsWith("xunit") || n.StartsWith("Newtonsoft");
        }

        static Type[] TypesOf(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return Array.FindAll(e.Types, t => t != null);
            }
        }

        internal static List<MethodInfo> InitMethods()
        {
            List<MethodInfo> result = new List<MethodInfo>();
            foreach (Assembly a in EngineAssemblies())
            {
                foreach (Type t in TypesOf(a))
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0 && !t.ContainsGenericParameters)
                            result.Add(m);
                    }
                }
            }
            return result;
        }

        internal static Type FindType(string name)
        {
            foreach (Assembly a in EngineAssemblies())
            {
                foreach (Type t in TypesOf(a))
                {
                    if (t.Name == name || t.FullName == name)
                        return t;
                }
            }
            return null;
        }
    }
}
