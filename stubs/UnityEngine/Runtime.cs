// Stand-in for the Unity engine (UnityEngine): simulated time, input state, the camera's
// screen-to-world mapping, Debug output, Application, PlayerPrefs kept in a file, Resources and the
// attributes the scripts carry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Stands in for Unity's per-frame runtime: Time and Input are advanced and cleared by internal
    /// calls after each simulated frame, the camera maps screen to world with fixed screen numbers,
    /// and PlayerPrefs and Resources keep lazily filled state that Reset clears.
    /// </summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        static float levelLoadTime;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void LevelLoaded() { levelLoadTime = time; }
        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = levelLoadTime = 0; timeScale = 1; frameCount = 0; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public int tapCount { get; set; }
    }

    public enum KeyCode { None, Escape, Space, Return, Backspace, Mouse0, A, D, S, W }

    public static class Input
    {
        internal static readonly List<Touch> touchList = new List<Touch>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static bool mouseHeld, mouseDown, mouseUp;

        public static Vector3 mousePosition { get; internal set; }
        public static Touch[] touches => touchList.ToArray();
        public static int touchCount => touchList.Count;
        public static Touch GetTouch(int index) => touchList[index];
        public static bool touchPressureSupported { get; internal set; }
        public static bool multiTouchEnabled { get; set; } = true;
        /// <summary>
        /// Only button 0 is ever reported; Unity also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        /// <summary>
        /// True only in the frame the key was pressed, since EndFrame clears the set; Unity keeps
        /// GetKey true while the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => keysDown.Contains(key);
        /// <summary>
        /// Always false, where Unity reports the frame a key is released.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) => false;

        /// <summary>After a frame: one-frame flags clear, ended touches go, the others stand still.</summary>
        internal static void EndFrame()
        {
            mouseDown = mouseUp = false;
            keysDown.Clear();
            touchList.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < touchList.Count; i++)
            {
                var t = touchList[i];
                t.phase = TouchPhase.Stationary;
                t.deltaPosition = Vector2.zero;
                touchList[i] = t;
            }
        }

        internal static void Reset() { touchList.Clear(); keysDown.Clear(); mouseHeld = mouseDown = mouseUp = touchPressureSupported = false; mousePosition = Vector3.zero; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes, where Unity reports the device's screen.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
        public static float dpi => 320f;
        public static bool fullScreen { get; set; } = true;
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public bool orthographic = true;
        public Color backgroundColor;

        public static Camera main
        {
            get
            {
                // The camera's enabled state is not checked, while Unity's Camera.main takes the
                // first enabled camera tagged MainCamera.
                foreach (var g in EngineLoop.SceneObjects())
                    if (g.activeInHierarchy && g.tag == "MainCamera") { var c = g.GetComponent<Camera>(); if (c) return c; }
                return null;
            }
        }

        float UnitsPerPixel => 2f * orthographicSize / Screen.height;

        /// <summary>
        /// Treats every camera as orthographic and unrotated, ignoring the orthographic flag and
        /// the rotation, unlike Unity; with size 5, screen x 1280 maps to camera x plus 640 ×
        /// 10/720 ≈ 8.89.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 c = transform.position;
            return new Vector3((w.x - c.x) / UnitsPerPixel + Screen.width / 2f, (w.y - c.y) / UnitsPerPixel + Screen.height / 2f, w.z - c.z);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Engine.Print(message?.ToString() ?? "Null"); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Engine.Print("Warning: " + message); }
        public static void LogError(object message) { Engine.Print("Error: " + message); }

        public static void LogException(Exception e)
        {
            Engine.exceptions.Add(e);
            Engine.Print("Exception: " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        /// <summary>
        /// Does nothing; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
    }

    public enum RuntimePlatform { Android, IPhonePlayer, OSXPlayer, WindowsPlayer, LinuxPlayer, WindowsEditor, OSXEditor, LinuxEditor }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        internal static string dataPath = Path.Combine(Path.GetTempPath(), "game-data");
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static string persistentDataPath { get { Directory.CreateDirectory(dataPath); return dataPath; } }
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string version => "1.0";
        public static bool isMobilePlatform => true;
        public static bool isEditor => false;
        public static void OpenURL(string url) { Engine.openedUrls.Add(url); Engine.Print("OpenURL " + url); }
        public static void Quit() { Engine.Print("Application.Quit"); }
    }

    public static class SystemInfo
    {
        public static string deviceModel => "Stand-in Device";
        public static string operatingSystem => "Android OS (stand-in)";
        public static string deviceUniqueIdentifier => "stand-in-device";
    }

    /// <summary>Saved values in a dictionary, written to a file in the persistent data folder on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        const string FileName = "PlayerPrefs.txt";

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null) Load();
                return values;
            }
        }

        static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        static void Load()
        {
            values = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            foreach (var line in File.ReadAllLines(FilePath, Encoding.UTF8))
            {
                var parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]), v = Unescape(parts[2]);
                switch (parts[0])
                {
                    case "i": values[key] = int.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
                    case "f": values[key] = float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
                    default: values[key] = v; break;
                }
            }
        }

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var kv in Values)
            {
                string kind = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, System.Globalization.CultureInfo.InvariantCulture);
                sb.Append(kind).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
            }
            File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) { Values[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Values[key] = value; Save(); }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; Save(); }
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        internal static void Reset() { values = null; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out var o)) return o;
            EngineLoop.buildingPrefab++;
            try { o = Engine.PrefabBuilder?.Invoke(path); }
            finally { EngineLoop.buildingPrefab--; }
            // Unity returns null without a warning; here one is printed, and the null is cached,
            // so it is printed once per path.
            if (o == null) Debug.LogWarning("Resources.Load: nothing at '" + path + "'");
            cache[path] = o;
            return o;
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;
        internal static void Reset() { cache.Clear(); }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    /// <summary>
    /// The constructor arguments are dropped, while Unity's attributes keep them in fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}
