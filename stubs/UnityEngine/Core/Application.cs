// Stand-in for UnityEngine.Application, Debug, LogType, SystemLanguage, Resources, PlayerPrefs and JsonUtility
// (Unity engine): console logging, data paths, quitting, registered resources, in-memory prefs and Unity-style JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish,
        Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        static string s_PersistentDataPath;
        static string s_StreamingAssetsPath;

        public static string persistentDataPath
        {
            get
            {
                // Unity points this at a per-company, per-product folder that the platform
                // chooses; here it is one fixed folder under the system temp directory unless
                // SetPersistentDataPath replaces it.
                if (s_PersistentDataPath == null)
                    s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent-data");
                return s_PersistentDataPath;
            }
        }

        public static void SetPersistentDataPath(string path)
        {
            s_PersistentDataPath = path;
        }

        // <repo>/StreamingAssets, found by walking up from the current directory.
        public static string streamingAssetsPath
        {
            get
            {
                if (s_StreamingAssetsPath != null)
                    return s_StreamingAssetsPath;
                for (DirectoryInfo d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
                {
                    string candidate = Path.Combine(d.FullName, "StreamingAssets");
                    if (Directory.Exists(candidate))
                        return s_StreamingAssetsPath = candidate;
                }
                // When no folder is found, this fallback is returned without being cached; Unity
                // returns the StreamingAssets folder under the build's data path.
                return Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets");
            }
        }

        /// <summary>
        /// Fixed at true; Unity returns false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;

        /// <summary>
        /// Starts as English whatever the machine runs; Unity reads the language from the operating
        /// system.
        /// </summary>
        static SystemLanguage s_SystemLanguage = SystemLanguage.English;

        public static SystemLanguage systemLanguage => s_SystemLanguage;

        // The machine's language, as the host or a test sets it.
        public static void SetSystemLanguage(SystemLanguage language)
        {
            s_SystemLanguage = language;
        }

        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            Loop.SendQuit();
            PlayerLoopDriver.QuitRequested = true;
        }

        static bool s_InCallback;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceived == null || s_InCallback)
                return;
            s_InCallback = true;
            try
            {
                logMessageReceived(condition, stackTrace, type);
            }
            catch (Exception)
            {
            }
            finally
            {
                s_InCallback = false;
            }
        }
    }

    public static class Debug
    {
        static void Write(LogType type, string message, string stackTrace)
        {
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "[Warning] " : type == LogType.Exception ? "[Exception] " : "[Error] ";
            Console.WriteLine(prefix + message);
            // Handlers get an empty stack trace for every call except LogException, while Unity
            // passes the caller's trace when stack-trace logging is on.
            Application.RaiseLog(message, stackTrace ?? "", type);
        }

        static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        public static void Log(object message)
        {
            Write(LogType.Log, Text(message), null);
        }

        /// <summary>
        /// The context is dropped; in Unity it only links the console entry to that object in the
        /// editor.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write(LogType.Log, Text(message), null);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args), null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, Text(message), null);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, Text(message), null);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args), null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, Text(message), null);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, Text(message), null);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args), null);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + Environment.NewLine + exception.StackTrace, exception.StackTrace);
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

        /// <summary>
        /// Empty here; Unity draws the line in the Scene view, and also in the Game view when
        /// gizmos are on.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f)
        {
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        static string Key(string path)
        {
            return path.Replace('\\', '/').Trim('/');
        }

        // The host and tests register the assets that the game loads by path.
        public static void Register(string path, Object asset)
        {
            s_Assets[Key(path)] = asset;
        }

        public static Object Load(string path)
        {
            Object asset;
            // Only registered paths resolve, ignoring case, and anything else gives null; Unity
            // searches the Resources folders built into the player.
            return s_Assets.TryGetValue(Key(path), out asset) ? asset : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }

        internal static void Reset()
        {
            s_Assets.Clear();
        }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        public static void SetInt(string key, int value)
        {
            s_Values[key] = value;
        }

        public static bool HasKey(string key)
        {
            return s_Values.ContainsKey(key);
        }

        // Writes the prefs to <persistentDataPath>/PlayerPrefs.json.
        public static void Save()
        {
            // Unity keeps prefs in the platform's own storage (the registry on Windows, a plist on
            // macOS); here they stay in memory until this call writes them out as JSON.
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonConvert.SerializeObject(s_Values, Formatting.Indented));
        }

        internal static void Reset()
        {
            s_Values.Clear();
        }
    }

    public static class JsonUtility
    {
        // Fields only: public or [SerializeField], not static/readonly/[NonSerialized], of types Unity serializes.
        sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                Stack<Type> chain = new Stack<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                    chain.Push(t);
                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (Cloner.IsSerializedField(f) && !typeof(Object).IsAssignableFrom(f.FieldType))
                            members.Add(f);
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Include
        };

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            return JsonConvert.DeserializeObject(json, type, s_Settings);
        }
    }
}
