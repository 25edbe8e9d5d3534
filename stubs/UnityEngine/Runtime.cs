// Stand-in for Unity's runtime statics and yield instructions: Time, Application, Screen, PlayerPrefs, Debug,
// ScriptableObject, Coroutine, WaitForSeconds(Realtime), WaitForEndOfFrame, WaitUntil, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Time
    {
        private static float s_TimeScale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = Mathf.Max(0, value);
        }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            // The real-time clock advances by the same simulated step as the frame clock, and is
            // not read from the wall clock as in Unity, so a realtime wait ends after enough
            // Advance calls however long they take.
            realtimeSinceStartup += step;
            deltaTime = step * s_TimeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0;
            frameCount = 0;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public static class Application
    {
        /// <summary>Environment variable that points persistentDataPath at another folder.</summary>
        public const string PersistentDataPathVariable = "STANDIN_PERSISTENT_DATA_PATH";

        public static event Action quitting;

        public static event Action<string, string, LogType> logMessageReceived;

        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// Fixed values: Unity reports the real editor and play state, the project's version and
        /// product name, and the operating system's language.
        /// </summary>
        public static bool isEditor => false;

        public static bool isPlaying => true;

        public static string version => "1.0";

        public static string productName => "Game";

        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Unity does not consult this environment variable. Without it, the path is built here
        /// under the local application data folder for every platform.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(PersistentDataPathVariable);
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", productName);
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Only logs the address, where Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log($"OpenURL: {url}");

        public static void Quit() => Player.RequestQuit();

        internal static void InvokeQuitting() => quitting?.Invoke();

        internal static void InvokeLog(string message, string stackTrace, LogType type) => logMessageReceived?.Invoke(message, stackTrace, type);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>
    /// Always 1080 by 1920, where Unity reports the real screen size.
    /// </summary>
    public static class Screen
    {
        public static int width => 1080;

        public static int height => 1920;

        public static int sleepTimeout { get; set; }
    }

    public static class Debug
    {
        private static void Write(LogType type, object message, string stackTrace = "")
        {
            var text = message?.ToString() ?? "Null";
            var prefix = type == LogType.Log ? "" : $"[{type}] ";
            Console.WriteLine(prefix + text);
            Application.InvokeLog(text, stackTrace, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);

        /// <summary>
        /// The context object is ignored here, while Unity uses it to highlight the object in the
        /// editor. Plain log messages also reach logMessageReceived with an empty stack trace.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);

        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogError(object message, Object context) => Write(LogType.Error, message);

        public static void LogException(Exception exception) => Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace);

        public static void LogException(Exception exception, Object context) => LogException(exception);
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_Values;
        private static string s_Path;

        private static Dictionary<string, object> Values
        {
            get
            {
                var path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_Values == null || s_Path != path)
                {
                    s_Path = path;
                    s_Values = File.Exists(path)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return s_Values;
            }
        }

        /// <summary>
        /// Every set writes the whole JSON file at once, where Unity keeps changes in memory until
        /// Save or quit and stores them in the registry or a plist rather than a JSON file.
        /// </summary>
        private static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        public static void SetInt(string key, int value) => Set(key, value);

        public static void SetFloat(string key, float value) => Set(key, value);

        public static void SetString(string key, string value) => Set(key, value);

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? Convert.ToInt32(v) : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) ? Convert.ToSingle(v) : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? Convert.ToString(v) : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void Save() => File.WriteAllText(s_Path ?? Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonConvert.SerializeObject(Values));
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = string.Empty;
            Messages.Send(so, "Awake", null);
            Messages.Send(so, "OnEnable", null);
            return so;
        }
    }

    // ---- yield instructions ----

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal object m_WaitingOn;
        internal bool m_WaitEndOfFrame;
        internal int m_ResumeFrame;
        internal float m_ResumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Root = routine;
            m_Stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_WaitUntil = -1;

        public WaitForSecondsRealtime(float time) => waitTime = time;

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_WaitUntil) return true;
                m_WaitUntil = -1;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate) => m_Predicate = predicate;

        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitWhile(Func<bool> predicate) => m_Predicate = predicate;

        public override bool keepWaiting => m_Predicate();
    }

    /// <summary>An operation that the frame loop completes (a scene load, a web request).</summary>
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_Completed;

        public bool isDone { get; private set; }

        /// <summary>
        /// Jumps from 0 to 1, with none of the intermediate progress Unity reports.
        /// </summary>
        public float progress => isDone ? 1f : 0f;

        /// <summary>
        /// Nothing in this class reads this flag. In Unity, a false value holds a scene load at 0.9
        /// progress.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value(this);
                else m_Completed += value;
            }
            remove => m_Completed -= value;
        }

        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            m_Completed?.Invoke(this);
        }
    }
}
