// Stand-in for the Unity engine: UnityEngine.Engine is not Unity API. It is the control panel that
// the host and the tests use in place of the Unity editor and player: run frames, register the
// scene and prefab builders, set input, report contacts, reset everything between tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Length of one frame in unscaled seconds.</summary>
        public static float FrameTime = 1f / 60f;
        /// <summary>Builds the objects of a scene by name (the host's table).</summary>
        public static Action<string> SceneBuilder;
        /// <summary>Builds the prefab at a Resources path (the host's table).</summary>
        public static Func<string, Object> PrefabBuilder;
        /// <summary>Where Debug.Log lines go.</summary>
        public static TextWriter Output = Console.Out;
        internal static readonly List<Exception> exceptions = new List<Exception>();
        internal static readonly List<string> openedUrls = new List<string>();
        public static IReadOnlyList<Exception> Exceptions => exceptions;
        public static IReadOnlyList<string> OpenedUrls => openedUrls;
        /// <summary>Every object of the loaded scenes, inactive ones too, in creation order.</summary>
        public static IEnumerable<GameObject> SceneObjects => EngineLoop.SceneObjects();

        internal static void Print(string line) { Output?.WriteLine(line); }

        /// <summary>Destroys every object and clears time, input, saved-value cache and the stand-ins' state.</summary>
        public static void Reset(string persistentDataPath)
        {
            EngineLoop.Reset();
            Time.Reset();
            Input.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            Physics2D.Reset();
            SceneManagement.SceneManager.Reset();
            Random.Reset(1);
            EventSystems.EventSystem.pointerOverUI = false;
            exceptions.Clear();
            openedUrls.Clear();
            Application.dataPath = persistentDataPath;
        }

        public static void Frame(int count = 1)
        {
            for (int i = 0; i < count; i++) EngineLoop.Step(FrameTime);
        }

        /// <summary>Runs frames for this many unscaled seconds.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            Frame(frames);
        }

        /// <summary>Loads a scene as SceneManager.LoadScene does and runs the frame that applies it.</summary>
        public static void LoadScene(string name)
        {
            SceneManagement.SceneManager.LoadScene(name);
            Frame();
        }

        /// <summary>Builds objects as a scene load does: Awake and OnEnable come after the builder has set every field.</summary>
        public static void Build(Action build)
        {
            int before = EngineLoop.sceneObjects.Count;
            EngineLoop.deferAwake++;
            try { build(); }
            finally { EngineLoop.deferAwake--; }
            foreach (var g in EngineLoop.sceneObjects.Skip(before).ToList())
                if (!g.destroyed && g.transform.parent == null) EngineLoop.Awaken(g);
        }

        /// <summary>Builds an object that stays out of the scene, as a prefab asset does.</summary>
        public static T Prefab<T>(Func<T> build)
        {
            EngineLoop.buildingPrefab++;
            try { return build(); }
            finally { EngineLoop.buildingPrefab--; }
        }

        public static bool IsPrefab(GameObject go) => go.isPrefab;

        public static Vector2 WorldToScreen(Vector2 world)
        {
            var cam = Camera.main;
            if (cam) return cam.WorldToScreenPoint(world);
            float upp = 10f / Screen.height;
            return new Vector2(world.x / upp + Screen.width / 2f, world.y / upp + Screen.height / 2f);
        }

        // ---- input for the next frame ----

        public static void MousePress(Vector2 world) { Input.mousePosition = WorldToScreen(world); Input.mouseDown = true; Input.mouseHeld = true; }
        public static void MouseDrag(Vector2 world) { Input.mousePosition = WorldToScreen(world); }
        public static void MouseRelease(Vector2 world) { Input.mousePosition = WorldToScreen(world); Input.mouseUp = true; Input.mouseHeld = false; }
        public static void Key(KeyCode key) { Input.keysDown.Add(key); }

        /// <summary>Whether the device reports touch pressure (off until a test turns it on).</summary>
        public static bool TouchPressureSupported { set => Input.touchPressureSupported = value; }

        /// <summary>A touch for the next frame; finger 0 also moves the mouse, as Unity does on a device.
        /// The pressure is 1, an average press, unless given.</summary>
        public static void Touch(TouchPhase phase, Vector2 world, int finger = 0, float pressure = 1f)
        {
            Vector2 screen = WorldToScreen(world);
            int i = Input.touchList.FindIndex(t => t.fingerId == finger);
            var touch = new Touch { fingerId = finger, position = screen, phase = phase, pressure = pressure, tapCount = 1 };
            if (i >= 0) { touch.deltaPosition = screen - Input.touchList[i].position; Input.touchList[i] = touch; }
            else Input.touchList.Add(touch);
            if (finger != 0) return;
            if (phase == TouchPhase.Began) MousePress(world);
            else if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled) MouseRelease(world);
            else MouseDrag(world);
        }

        // ---- contacts ----

        /// <summary>
        /// Reports that two objects touch, as the physics engine would on an overlap: each object's
        /// scripts get OnTriggerEnter2D (when either collider is a trigger) or OnCollisionEnter2D
        /// about the other, unless a collider is missing, disabled or inactive, or the pair is ignored.
        /// </summary>
        public static bool Contact(GameObject a, GameObject b)
        {
            var ca = Active(a); var cb = Active(b);
            if (ca == null || cb == null || Physics2D.GetIgnoreCollision(ca, cb)) return false;
            if (ca.isTrigger || cb.isTrigger)
            {
                Send(ca, "OnTriggerEnter2D", cb);
                if (cb && ca) Send(cb, "OnTriggerEnter2D", ca);
            }
            else
            {
                Send(ca, "OnCollisionEnter2D", new Collision2D(cb, ca));
                if (cb && ca) Send(cb, "OnCollisionEnter2D", new Collision2D(ca, cb));
            }
            return true;
        }

        static Collider2D Active(GameObject g)
        {
            if (!g || !g.activeInHierarchy) return null;
            return g.GetComponents<Collider2D>().FirstOrDefault(c => c && c.enabled);
        }

        static void Send(Collider2D to, string message, object arg)
        {
            var targets = new List<GameObject> { to.gameObject };
            var rb = to.attachedRigidbody;
            if (rb && rb.gameObject != to.gameObject) targets.Add(rb.gameObject);
            foreach (var g in targets)
                foreach (var m in g.GetComponents<MonoBehaviour>())
                    if (m && g.activeInHierarchy) EngineLoop.Call(m, message, arg);
        }
    }
}
