// Stand-in for UnityEngine.Object, ScriptableObject, TextAsset and HideFlags (Unity engine): names, instance ids,
// Destroy/DontDestroyOnLoad, Instantiate as a deep clone with references remapped, Find, and "destroyed == null".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        static int s_NextId;

        readonly int m_InstanceId = ++s_NextId;
        internal string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_Destroying;

        public HideFlags hideFlags { get; set; }

        public string name
        {
            get
            {
                Component c = this as Component;
                return c != null && (object)c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name;
            }
            set
            {
                Component c = this as Component;
                if (c != null && (object)c.m_GameObject != null)
                    c.m_GameObject.m_Name = value;
                else
                    m_Name = value;
            }
        }

        public int GetInstanceID()
        {
            return m_InstanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        internal static bool IsNull(Object o)
        {
            return (object)o == null || o.m_Destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null)
                return IsNull(b);
            if ((object)b == null)
                return IsNull(a);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj))
                return;
            Loop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            Loop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component)
                go = ((Component)target).m_GameObject;
            if (IsNull(go))
                return;
            if ((object)go.transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.SetSceneRecursive(SceneManager.DontDestroyHandle);
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, null, false, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Instantiate(original, parent, false, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Instantiate(original, parent, instantiateInWorldSpace, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Instantiate(original, null, true, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Instantiate(original, parent, true, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            List<Object> found = FindAll(typeof(T), true);
            return found.Count > 0 ? (T)found[0] : null;
        }

        public static Object FindObjectOfType(Type type)
        {
            List<Object> found = FindAll(type, true);
            return found.Count > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            List<Object> found = FindAll(typeof(T), false, includeInactive);
            T[] result = new T[found.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = (T)found[i];
            return result;
        }

        // Live objects on active GameObjects of loaded scenes, in creation order.
        internal static List<Object> FindAll(Type type, bool firstOnly, bool includeInactive = false)
        {
            List<Object> result = new List<Object>();
            List<GameObject> all = Loop.Objects;
            for (int i = 0; i < all.Count; i++)
            {
                GameObject go = all[i];
                if (go.m_Destroyed || go.m_SceneHandle == SceneManager.AssetHandle || (!includeInactive && !go.activeInHierarchy))
                    continue;
                if (type.IsInstanceOfType(go))
                    result.Add(go);
                foreach (Component c in go.m_Components)
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c))
                        result.Add(c);
                }
                if (firstOnly && result.Count > 0)
                    break;
            }
            return result;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Cloner.CreateFresh(type);
            Cloner.FillSerializedDefaults(so);
            Loop.AwakeAsset(so);
            return so;
        }

        public static ScriptableObject CreateInstance(string className)
        {
            Type type = Loop.FindType(className);
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name.");
                return null;
            }
            return CreateInstance(type);
        }
    }

    public class TextAsset : Object
    {
        readonly string m_Text;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Text = text ?? "";
        }

        public string text => m_Text;

        /// <summary>
        /// Encodes the text as UTF-8 on every read; Unity returns the raw bytes of the imported
        /// file, which need not be text.
        /// </summary>
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(m_Text);

        public override string ToString()
        {
            return m_Text;
        }
    }

    // Instantiate: fresh instances (field initializers run), then serialized fields copied with references
    // into the cloned hierarchy remapped to their clones.
    internal static class Cloner
    {
        static readonly Assembly s_Stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_Plain = new Dictionary<Type, bool>();
        static readonly Dictionary<Type, bool> s_Serializable = new Dictionary<Type, bool>();

        internal static object CreateFresh(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if ((object)original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject;
            if ((object)srcGo == null && original is Component)
                srcGo = ((Component)original).m_GameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if ((object)srcGo == null)
            {
                Object copy = (Object)CreateFresh(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.m_Name = original.name + "(Clone)";
                copy.hideFlags = original.hideFlags;
                if (copy is ScriptableObject)
                    Loop.AwakeAsset(copy);
                return copy;
            }

            List<GameObject> made = new List<GameObject>();
            GameObject root = CloneTree(srcGo, map, made);
            root.m_Name = srcGo.m_Name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component)
                    CopyFields(pair.Key, pair.Value, map);
            }

            Transform t = root.transform;
            root.m_SceneHandle = (object)parent != null ? parent.m_GameObject.m_SceneHandle : SceneManager.ActiveHandle;
            if ((object)parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            if (hasPose)
            {
                t.position = position;
                t.rotation = rotation;
            }
            else if ((object)parent != null && worldSpace)
            {
                // Only position and rotation are moved to world space, and local scale stays as
                // copied; Unity also keeps the world scale under the new parent.
                t.position = srcGo.transform.position;
                t.rotation = srcGo.transform.rotation;
            }
            foreach (GameObject go in made)
            {
                go.m_SceneHandle = root.m_SceneHandle;
                Loop.Objects.Add(go);
            }
            foreach (GameObject go in made)
            {
                foreach (Component c in go.m_Components.ToArray())
                    Loop.Attach(c);
            }
            foreach (GameObject go in made)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!go.m_Destroyed && go.activeInHierarchy)
                        Loop.Activate(c);
                }
            }
            if (original is Component)
                return (Object)map[original];
            return root;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<GameObject> made)
        {
            Transform st = src.transform;
            GameObject go = new GameObject(src.m_Name, st.GetType(), true);
            made.Add(go);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.m_Tag = src.m_Tag;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            Transform t = go.transform;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            map[src] = go;
            map[st] = t;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                    continue;
                Component copy = (Component)CreateFresh(c.GetType());
                copy.m_GameObject = go;
                if (c is Behaviour)
                    ((Behaviour)copy).m_Enabled = ((Behaviour)c).m_Enabled;
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.m_Children)
            {
                GameObject cc = CloneTree(child.m_GameObject, map, made);
                cc.transform.m_Parent = t;
                t.m_Children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in FieldsOf(src.GetType()))
                f.SetValue(dst, Copy(f.GetValue(src), map, 0));
        }

        static object Copy(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null)
                return null;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate)
                return v;
            Object o = v as Object;
            if ((object)o != null)
            {
                object m;
                return map.TryGetValue(o, out m) ? m : o;
            }
            if (depth > 10)
                return v;
            if (t.IsArray)
            {
                Array a = (Array)v;
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    n.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)v;
                IList n = (IList)Activator.CreateInstance(t, list.Count);
                foreach (object item in list)
                    n.Add(Copy(item, map, depth + 1));
                return n;
            }
            if (v is IDictionary && t.Assembly != s_Stubs)
            {
                IDictionary d = (IDictionary)v;
                IDictionary n = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in d)
                    n[Copy(e.Key, map, depth + 1)] = Copy(e.Value, map, depth + 1);
                return n;
            }
            if (t.IsValueType)
            {
                if (IsPlain(t))
                    return v;
                object boxed = v;
                foreach (FieldInfo f in FieldsOf(t))
                    f.SetValue(boxed, Copy(f.GetValue(v), map, depth + 1));
                return boxed;
            }
            if (IsSerializableType(t))
            {
                object n = CreateFresh(t);
                foreach (FieldInfo f in FieldsOf(t))
                    f.SetValue(n, Copy(f.GetValue(v), map, depth + 1));
                return n;
            }
            return v;
        }

        // A struct whose fields are all primitives or enums is copied as a whole.
        static bool IsPlain(Type t)
        {
            bool plain;
            lock (s_Plain)
            {
                if (s_Plain.TryGetValue(t, out plain))
                    return plain;
            }
            plain = true;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum)
                    plain = false;
            }
            lock (s_Plain)
                s_Plain[t] = plain;
            return plain;
        }

        static bool IsFramework(Assembly a)
        {
            string n = a.GetName().Name;
            return n == "mscorlib" || n == "netstandard" || n == "System" || n.StartsWith("System.") || n.StartsWith("Microsoft.");
        }

        // Unity serializes primitives, enums, strings, Objects, [Serializable] types, its own types, arrays and Lists of those.
        internal static bool IsSerializableType(Type t)
        {
            bool ok;
            lock (s_Serializable)
            {
                if (s_Serializable.TryGetValue(t, out ok))
                    return ok;
            }
            // Arrays and Lists are judged only by their element type, so nested ones such as
            // int[][] or List<List<int>> pass here, though Unity does not serialize them.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                ok = true;
            else if (t.IsArray)
                ok = t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                ok = IsSerializableType(t.GetGenericArguments()[0]);
            else if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer)
                ok = false;
            else
                ok = t.Assembly == s_Stubs ? !typeof(YieldInstruction).IsAssignableFrom(t) && !typeof(IEnumerator).IsAssignableFrom(t)
                    : t.IsSerializable && !IsFramework(t.Assembly);
            lock (s_Serializable)
                s_Serializable[t] = ok;
            return ok;
        }

        static bool IsCore(Type t)
        {
            return t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component)
                || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform)
                || t == typeof(ScriptableObject) || t == typeof(GameObject);
        }

        // Fields copied on Instantiate: serialized fields for the game's types, every instance field for stand-ins
        // (types of this assembly), never the core's own plumbing.
        internal static FieldInfo[] FieldsOf(Type type)
        {
            FieldInfo[] fields;
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out fields))
                    return fields;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsCore(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (t.Assembly == s_Stubs ? !f.IsNotSerialized : IsSerializedField(f))
                        list.Add(f);
                }
            }
            fields = list.ToArray();
            lock (s_Fields)
                s_Fields[type] = fields;
            return fields;
        }

        // Unity's serializer never leaves a serialized string, array, List or [Serializable] class null: a
        // component or asset (as a scene or prefab holds it) starts with empty ones.
        internal static void FillSerializedDefaults(object obj, int depth = 0)
        {
            if (depth > 7 || obj.GetType().Assembly == s_Stubs)
                return;
            foreach (FieldInfo f in FieldsOf(obj.GetType()))
            {
                Type t = f.FieldType;
                if (f.GetValue(obj) != null || t.IsValueType || typeof(Object).IsAssignableFrom(t))
                    continue;
                object value = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : CreateFresh(t);
                f.SetValue(obj, value);
                if (!t.IsArray && !(value is IList) && value is not string)
                    FillSerializedDefaults(value, depth + 1);
            }
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
                return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                return false;
            return IsSerializableType(f.FieldType);
        }
    }
}
