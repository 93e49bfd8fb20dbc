// Stand-in for UnityEngine.GameObject, Component, Behaviour and MonoBehaviour (Unity engine): components, activation,
// tags, Find, GetComponent* (interfaces allowed), SendMessage, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal string m_Tag = "Untagged";
        internal int m_SceneHandle;
        internal bool m_IsAsset;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            Type transformType = typeof(Transform);
            foreach (Type t in components)
            {
                if (typeof(Transform).IsAssignableFrom(t))
                    transformType = t;
            }
            Init(name, transformType);
            m_SceneHandle = SceneManager.ActiveHandle;
            Loop.Objects.Add(this);
            Loop.Attach(transform);
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t))
                    AddComponent(t);
            }
        }

        // Used by Instantiate: the clone is registered and awoken by the cloner once it is whole.
        internal GameObject(string name, Type transformType, bool clone)
        {
            Init(name, transformType);
        }

        void Init(string name, Type transformType)
        {
            m_Name = name ?? "";
            Transform t = (Transform)Cloner.CreateFresh(transformType);
            t.m_GameObject = this;
            m_Components.Add(t);
        }

        public Transform transform => (Transform)m_Components[0];

        public GameObject gameObject => this;

        /// <summary>
        /// Any int is stored as the layer here, while Unity reports an error for a layer outside 0
        /// to 31.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is stored as the tag here, while Unity throws a UnityException for a tag that
        /// is not defined in the project's tag list.
        /// </summary>
        public string tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return m_Tag == tag;
        }

        public Scene scene => new Scene(m_SceneHandle);

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                Transform t = transform;
                while (true)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                        return false;
                    if ((object)t.m_Parent == null)
                        return !t.m_GameObject.m_IsAsset;
                    t = t.m_Parent;
                }
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
                return;
            Loop.ChangeActivation(this, () => m_ActiveSelf = value);
        }

        internal void SetSceneRecursive(int handle)
        {
            m_SceneHandle = handle;
            foreach (Transform child in transform.m_Children)
                child.m_GameObject.SetSceneRecursive(handle);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed)
                return null;
            if (typeof(Transform).IsAssignableFrom(componentType))
                return ReplaceTransform(componentType);
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if ((object)req.m_Type0 != null && GetComponent(req.m_Type0) == null)
                    AddComponent(req.m_Type0);
            }
            Component c = (Component)Cloner.CreateFresh(componentType);
            Cloner.FillSerializedDefaults(c);
            c.m_GameObject = this;
            m_Components.Add(c);
            Loop.Attach(c);
            if (activeInHierarchy)
                Loop.Activate(c);
            return c;
        }

        // A RectTransform added to a GameObject takes the place of its Transform, as in Unity.
        Transform ReplaceTransform(Type type)
        {
            Transform old = transform;
            if (old.GetType() == type)
                return old;
            Transform t = (Transform)Cloner.CreateFresh(type);
            t.m_GameObject = this;
            t.m_LocalPosition = old.m_LocalPosition;
            t.m_LocalRotation = old.m_LocalRotation;
            t.m_LocalScale = old.m_LocalScale;
            t.m_Parent = old.m_Parent;
            if ((object)t.m_Parent != null)
                t.m_Parent.m_Children[t.m_Parent.m_Children.IndexOf(old)] = t;
            t.m_Children.AddRange(old.m_Children);
            foreach (Transform child in t.m_Children)
                child.m_Parent = t;
            m_Components[0] = t;
            old.OnDetached();
            old.m_Destroyed = true;
            Loop.Attach(t);
            return t;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T)
                    return (T)(object)c;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            Collect(result, false, false);
            return result.ToArray();
        }

        void Collect<T>(List<T> result, bool children, bool includeInactive)
        {
            if (!includeInactive && children && !activeInHierarchy)
                return;
            foreach (Component c in m_Components)
            {
                if (c is T)
                    result.Add((T)(object)c);
            }
            if (!children)
                return;
            foreach (Transform child in transform.m_Children.ToArray())
                child.m_GameObject.Collect(result, true, includeInactive);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            Collect(result, true, includeInactive);
            return result.Count > 0 ? result[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            Collect(result, true, includeInactive);
            return result.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; (object)t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.activeInHierarchy)
                    continue;
                T found = t.m_GameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }

        // No name finds nothing (the game falls back when a saved door's name is missing).
        public static GameObject Find(string name)
        {
            if (name == null)
                return null;
            string[] path = name.Split('/');
            bool fromRoot = name.StartsWith("/");
            foreach (GameObject go in Loop.Objects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy || go.m_Name != path[path.Length - 1])
                    continue;
                Transform t = go.transform;
                bool match = true;
                for (int i = path.Length - 2; i >= 0 && match; i--)
                {
                    if (path[i].Length == 0 && i == 0)
                        break;
                    t = t.m_Parent;
                    match = (object)t != null && t.m_GameObject.m_Name == path[i];
                }
                if (match && fromRoot && (object)t.m_Parent != null)
                    match = false;
                if (match)
                    return go;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] found = FindGameObjectsWithTag(tag);
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>
        /// A tag that was never set on any object gives an empty array here, while Unity throws a
        /// UnityException when the tag is not defined in the project.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject go in Loop.Objects)
            {
                if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy)
                    result.Add(go);
            }
            return result.ToArray();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
                any |= t.m_GameObject.Deliver(methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        bool Deliver(string methodName, object value)
        {
            bool any = false;
            foreach (Component c in m_Components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_Destroyed)
                    continue;
                MethodInfo m = Messages.FindByName(c.GetType(), methodName, value);
                if (m == null)
                    continue;
                any = true;
                Loop.Call(c, m, m.GetParameters().Length == 0 ? null : new object[] { value });
            }
            return any;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;

        public GameObject gameObject => m_GameObject;

        public Transform transform => (object)m_GameObject == null ? null : m_GameObject.transform;

        /// <summary>
        /// As on GameObject, any string is taken as the tag, where Unity throws for a tag that is
        /// not defined.
        /// </summary>
        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return m_GameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return m_GameObject.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return m_GameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return m_GameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return m_GameObject.GetComponentInParent<T>();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            m_GameObject.SendMessage(methodName, value, options);
        }

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            m_GameObject.BroadcastMessage(methodName, value, options);
        }

        // Stand-in components override these to learn when they join or leave a GameObject (clones included).
        internal virtual void OnAttached()
        {
        }

        internal virtual void OnDetached()
        {
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal bool m_EnabledState;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                Loop.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && (object)m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (!CanStartCoroutine())
                return null;
            return Loop.StartRoutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            if (!CanStartCoroutine())
                return null;
            MethodInfo m = Messages.FindByName(GetType(), methodName, value);
            IEnumerator routine = m == null ? null : Loop.Call(this, m, m.GetParameters().Length == 0 ? null : new object[] { value }, false) as IEnumerator;
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Loop.StartRoutine(this, routine, methodName);
        }

        bool CanStartCoroutine()
        {
            if (m_Destroyed || (object)m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return false;
            }
            return true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in Loop.Routines.ToArray())
            {
                if (!co.m_Done && co.m_Owner == this && co.m_Routine == routine)
                    Loop.StopRoutine(co);
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this)
                Loop.StopRoutine(routine);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in Loop.Routines.ToArray())
            {
                if (!co.m_Done && co.m_Owner == this && co.m_MethodName == methodName)
                    Loop.StopRoutine(co);
            }
        }

        public void StopAllCoroutines()
        {
            Loop.StopAllRoutines(this);
        }

        public void Invoke(string methodName, float time)
        {
            if (Messages.FindByName(GetType(), methodName, null) == null)
            {
                Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            Loop.Invokes.Add(new InvokeCall { Owner = this, Method = methodName, Due = Time.s_Time + time });
        }

        public void CancelInvoke(string methodName)
        {
            foreach (InvokeCall call in Loop.Invokes)
            {
                if (call.Owner == this && call.Method == methodName)
                    call.Cancelled = true;
            }
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
