// Stand-in for UnityEngine.SceneManagement and UnityEngine.AsyncOperation (Unity engine): scenes without content,
// single loads that destroy what is not DontDestroyOnLoad, additive loads, unloads, the active scene and the events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Action m_Action;
        internal bool m_AtFrameEnd;
        internal int m_Frame;
        bool m_IsDone;

        public bool isDone => m_IsDone;

        /// <summary>
        /// This progress stays at a fixed 0.9 until the operation completes. In Unity, a load's
        /// progress rises from 0 and stops at 0.9 only while scene activation is held back.
        /// </summary>
        public float progress => m_IsDone ? 1f : 0.9f;

        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            if (m_Action != null)
                m_Action();
            m_IsDone = true;
            if (completed != null)
                completed(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public int handle => m_Handle;

        public string name => SceneManager.Data(m_Handle)?.Name;

        public int buildIndex => SceneManager.Data(m_Handle) == null ? -1 : SceneManager.Data(m_Handle).BuildIndex;

        public bool isLoaded => SceneManager.Data(m_Handle) != null && SceneManager.Data(m_Handle).Loaded;

        public bool IsValid()
        {
            return SceneManager.Data(m_Handle) != null;
        }

        /// <summary>
        /// A scene that is not loaded is not rejected here; the method just returns whatever root
        /// objects still carry its handle. Unity throws an ArgumentException in that case.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in Loop.Objects)
            {
                if (!go.m_Destroyed && go.m_SceneHandle == m_Handle && (object)go.transform.m_Parent == null)
                    roots.Add(go);
            }
            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.m_Handle == b.m_Handle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.m_Handle != b.m_Handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene && ((Scene)other).m_Handle == m_Handle;
        }

        public override int GetHashCode()
        {
            return m_Handle;
        }
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public string Name;
            public int BuildIndex;
            public int Handle;
            public bool Loaded;
        }

        internal const int DontDestroyHandle = -1;
        internal const int AssetHandle = -2;
        const string BootScene = "Boot";

        static readonly Dictionary<int, SceneData> s_All = new Dictionary<int, SceneData>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly List<string> s_BuildNames = new List<string>();
        static readonly List<AsyncOperation> s_Ops = new List<AsyncOperation>();
        static SceneData s_Active;
        static int s_NextHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            Reset();
        }

        internal static SceneData Data(int handle)
        {
            SceneData d;
            return s_All.TryGetValue(handle, out d) ? d : null;
        }

        internal static int ActiveHandle => s_Active.Handle;

        public static int sceneCount => s_Loaded.Count;

        public static Scene GetActiveScene()
        {
            return new Scene(s_Active.Handle);
        }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= s_Loaded.Count)
                throw new ArgumentException("Invalid scene index");
            return new Scene(s_Loaded[index].Handle);
        }

        /// <summary>
        /// Any scene name is accepted, and a name seen for the first time gets the next free build
        /// index through BuildIndexOf. Unity, by contrast, logs an error and loads nothing for a
        /// scene that is not in the build settings.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Loop.InFrame)
                Load(sceneName, mode);
            else
                s_Ops.Add(new AsyncOperation { m_Action = () => Load(sceneName, mode), m_AtFrameEnd = true });
        }

        /// <summary>
        /// This accepts any scene name and always returns an operation. Unity, by contrast, logs an
        /// error and returns null for a scene that is not in the build settings.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            AsyncOperation op = new AsyncOperation { m_Action = () => Load(sceneName, mode), m_Frame = Time.frameCount };
            s_Ops.Add(op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadAsync(s_Loaded.Find(s => s.Name == sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            return UnloadAsync(s_Loaded.Find(s => s.BuildIndex == sceneBuildIndex));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            return UnloadAsync(s_Loaded.Find(s => s.Handle == scene.handle));
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null || !scene.isLoaded || (object)go.transform.m_Parent != null)
                throw new ArgumentException("Gameobject must be a valid root object in a loaded scene.");
            go.SetSceneRecursive(scene.handle);
        }

        static AsyncOperation UnloadAsync(SceneData data)
        {
            if (data == null || !data.Loaded)
                return null;
            AsyncOperation op = new AsyncOperation { m_Action = () => Unload(data), m_Frame = Time.frameCount };
            s_Ops.Add(op);
            return op;
        }

        // Async operations complete at the start of the next frame (once scene activation is allowed);
        // LoadScene called during a frame takes effect at its end.
        internal static void ProcessOperations(bool frameEnd)
        {
            foreach (AsyncOperation op in s_Ops.ToArray())
            {
                bool due = frameEnd ? op.m_AtFrameEnd : !op.m_AtFrameEnd && op.m_Frame < Time.frameCount && op.allowSceneActivation;
                if (!due)
                    continue;
                s_Ops.Remove(op);
                op.Complete();
            }
        }

        static int BuildIndexOf(string name)
        {
            int i = s_BuildNames.IndexOf(name);
            if (i >= 0)
                return i;
            s_BuildNames.Add(name);
            return s_BuildNames.Count - 1;
        }

        static SceneData NewScene(string name)
        {
            SceneData d = new SceneData { Name = name, BuildIndex = BuildIndexOf(name), Handle = ++s_NextHandle, Loaded = true };
            s_All[d.Handle] = d;
            s_Loaded.Add(d);
            return d;
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Loop.Objects.ToArray())
                {
                    if (!go.m_Destroyed && (object)go.transform.m_Parent == null && go.m_SceneHandle != DontDestroyHandle && !go.m_IsAsset
                        && (go.hideFlags & HideFlags.DontSave) != HideFlags.DontSave)
                        Loop.DestroyNow(go);
                }
                foreach (SceneData old in s_Loaded.ToArray())
                {
                    old.Loaded = false;
                    s_Loaded.Remove(old);
                    if (sceneUnloaded != null)
                        sceneUnloaded(new Scene(old.Handle));
                }
            }
            SceneData d = NewScene(name);
            if (mode == LoadSceneMode.Single)
            {
                Scene previous = new Scene(s_Active.Handle);
                s_Active = d;
                Time.s_LevelLoadTime = Time.s_Time;
                if (activeSceneChanged != null)
                    activeSceneChanged(previous, new Scene(d.Handle));
            }
            if (sceneLoaded != null)
                sceneLoaded(new Scene(d.Handle), mode);
        }

        static void Unload(SceneData data)
        {
            if (!data.Loaded)
                return;
            if (s_Loaded.Count == 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + data.Name + " is not supported.");
                return;
            }
            foreach (GameObject go in Loop.Objects.ToArray())
            {
                if (!go.m_Destroyed && go.m_SceneHandle == data.Handle && (object)go.transform.m_Parent == null)
                    Loop.DestroyNow(go);
            }
            data.Loaded = false;
            s_Loaded.Remove(data);
            if (sceneUnloaded != null)
                sceneUnloaded(new Scene(data.Handle));
            if (s_Active == data)
            {
                s_Active = s_Loaded[0];
                if (activeSceneChanged != null)
                    activeSceneChanged(new Scene(data.Handle), new Scene(s_Active.Handle));
            }
        }

        internal static void Reset()
        {
            s_All.Clear();
            s_Loaded.Clear();
            s_BuildNames.Clear();
            s_Ops.Clear();
            s_All[DontDestroyHandle] = new SceneData { Name = "DontDestroyOnLoad", BuildIndex = -1, Handle = DontDestroyHandle, Loaded = true };
            s_Active = NewScene(BootScene);
        }
    }
}
