// Stand-in for the Unity engine (UnityEngine): the player loop. It keeps the loaded objects, sends
// the lifecycle messages by name (private ones and base-class ones too), runs Start, FixedUpdate,
// Update, Invoke, coroutines and LateUpdate each frame, moves rigidbodies, applies Destroy and scene
// loads at the end of the frame, and clones objects for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class EngineLoop
    {
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<Action> nextFrame = new List<Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<Action> resetHooks = new List<Action>();
        internal static int buildingPrefab;
        internal static int deferAwake;
        /// <summary>While a scene, a prefab or a clone is being built, before any of its scripts runs.</summary>
        internal static bool Building => deferAwake > 0 || buildingPrefab > 0;
        internal static string pendingScene;

        class InvokeEntry { public MonoBehaviour owner; public string name; public float due; public float rate; }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            if (!go.isPrefab && !go.registered) { go.registered = true; sceneObjects.Add(go); }
        }

        internal static IEnumerable<GameObject> SceneObjects() => sceneObjects.Where(g => !g.destroyed).ToList();

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (var g in SceneObjects())
            {
                if (!g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static GameObject Find(string name)
        {
            string trimmed = name.TrimStart('/');
            string[] parts = trimmed.Split(new[] { '/' }, 2);
            foreach (var g in SceneObjects())
            {
                if (!g.activeInHierarchy || g.name != parts[0]) continue;
                if (name.StartsWith("/") && g.transform.parent != null) continue;
                if (parts.Length == 1) return g;
                var t = g.transform.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            methods[(type, name)] = m;
            return m;
        }

        internal static object Call(Component target, string name, params object[] args)
        {
            var m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            var ps = m.GetParameters();
            object[] a = ps.Length == 0 ? null : ps.Select((p, i) => args != null && i < args.Length ? args[i] : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
            try
            {
                return m.Invoke(target, a);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void SendMessage(GameObject go, string name, object value, bool broadcast)
        {
            var targets = broadcast ? go.transform.SelfAndDescendants().Select(t => t.gameObject) : new[] { go };
            // A message that no script answers is dropped silently; Unity's SendMessage logs an
            // error by default when nothing receives it.
            foreach (var g in targets.ToList())
                foreach (var c in g.components.OfType<MonoBehaviour>().ToList())
                    if (!c.destroyed) Call(c, name, value);
        }

        static void Walk(Transform t, Action<Transform> f)
        {
            f(t);
            foreach (var c in t.children.ToArray()) if (c.gameObject.activeSelfFlag) Walk(c, f);
        }

        internal static void Awaken(GameObject root)
        {
            if (root.isPrefab || deferAwake > 0 || !root.activeInHierarchy) return;
            Walk(root.transform, t =>
            {
                foreach (var c in t.gameObject.components.OfType<Behaviour>().ToList())
                {
                    if (c.destroyed || !t.gameObject.activeInHierarchy) continue;
                    if (c is MonoBehaviour mb && !mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
                    if (c.enabledFlag && !c.destroyed && t.gameObject.activeInHierarchy) Call(c, "OnEnable");
                }
            });
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive || go.isPrefab || deferAwake > 0) return;
            if (now) { Awaken(go); return; }
            Walk(go.transform, t =>
            {
                foreach (var c in t.gameObject.components.OfType<Behaviour>().ToList())
                {
                    if (c.destroyed) continue;
                    if (c.enabledFlag && (!(c is MonoBehaviour m) || m.awoken)) Call(c, "OnDisable");
                    if (c is MonoBehaviour mb) StopCoroutines(mb, x => true);
                }
            });
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.activeSelfFlag == value) return;
            bool was = go.activeInHierarchy;
            go.activeSelfFlag = value;
            ActiveChanged(go, was);
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.enabledFlag == value) return;
            b.enabledFlag = value;
            if (b.gameObject == null || b.gameObject.isPrefab || deferAwake > 0 || !b.gameObject.activeInHierarchy) return;
            if (b is MonoBehaviour mb && !mb.awoken) return;
            Call(b, value ? "OnEnable" : "OnDisable");
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = go;
            go.components.Add(c);
            if (c is Behaviour b) behaviours.Add(b);
            if (c is MonoBehaviour mb && !go.isPrefab && deferAwake == 0 && go.activeInHierarchy)
            {
                mb.awoken = true;
                Call(mb, "Awake");
                if (mb.enabledFlag && !mb.destroyed && go.activeInHierarchy) Call(mb, "OnEnable");
            }
            return c;
        }

        // ---- destroy ----

        internal static void Destroy(Object obj, float t)
        {
            if (!Object.IsAlive(obj)) return;
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            if (obj is GameObject go)
            {
                var all = go.transform.SelfAndDescendants().Select(x => x.gameObject).ToList();
                if (go.activeInHierarchy && !go.isPrefab)
                    Walk(go.transform, x =>
                    {
                        foreach (var b in x.gameObject.components.OfType<Behaviour>().ToList())
                            if (!b.destroyed && b.enabledFlag && (!(b is MonoBehaviour m) || m.awoken)) Call(b, "OnDisable");
                    });
                foreach (var g in all)
                    foreach (var m in g.components.OfType<MonoBehaviour>().ToList())
                        if (!m.destroyed && m.awoken) Call(m, "OnDestroy");
                if (go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
                go.transform.parentT = null;
                foreach (var g in all)
                {
                    foreach (var c in g.components) Forget(c);
                    g.destroyed = true;
                    sceneObjects.Remove(g);
                }
            }
            else if (obj is Transform) { }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.enabledFlag && c.gameObject.activeInHierarchy && (!(b is MonoBehaviour m0) || m0.awoken)) Call(b, "OnDisable");
                if (c is MonoBehaviour m && m.awoken) Call(m, "OnDestroy");
                c.gameObject.components.Remove(c);
                Forget(c);
            }
            else obj.destroyed = true;
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is Behaviour b) behaviours.Remove(b);
            if (c is MonoBehaviour mb) { StopCoroutines(mb, x => true); CancelInvoke(mb, null); }
        }

        // ---- coroutines and invokes ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            try { c.Advance(); }
            catch (Exception e) { c.Stop(); Debug.LogException(e); }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.ToList()) if (c.owner == (object)owner && which(c)) c.Stop();
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.Stop(); continue; }
                if (c.Ready(endOfFrame)) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate)
        {
            invokes.Add(new InvokeEntry { owner = owner, name = name, due = Time.time + time, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string name)
        {
            invokes.RemoveAll(i => i.owner == (object)owner && (name == null || i.name == name));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string name) => invokes.Any(i => i.owner == (object)owner && (name == null || i.name == name));

        static void RunInvokes()
        {
            foreach (var i in invokes.ToList())
            {
                if (!invokes.Contains(i)) continue;
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (Time.time < i.due) continue;
                if (i.rate > 0) i.due += i.rate; else invokes.Remove(i);
                Call(i.owner, i.name);
            }
        }

        /// <summary>Runs an action at the start of the next frame (outside-service callbacks).</summary>
        internal static void Later(Action a) { nextFrame.Add(a); }

        // ---- the frame ----

        internal static void Step(float dt)
        {
            Networking.WebResult.AwaitLocal();
            Time.Advance(dt);
            var later = nextFrame.ToList();
            nextFrame.Clear();
            foreach (var a in later)
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }

            foreach (var b in behaviours.ToList())
            {
                if (b is MonoBehaviour mb && !mb.started && mb.awoken && !mb.destroyed && mb.isActiveAndEnabled && !mb.gameObject.isPrefab)
                {
                    mb.started = true;
                    var r = Call(mb, "Start");
                    if (r is IEnumerator e && !mb.destroyed) StartCoroutine(mb, e);
                }
            }

            // FixedUpdate and the physics step run exactly once per frame, using the frame's
            // deltaTime; Unity runs them as often as fixedDeltaTime fits into the elapsed time,
            // which can be zero or several times in a frame.
            ForEachRunning("FixedUpdate");
            Physics2D.Simulate(Time.deltaTime);
            ForEachRunning("Update");
            RunInvokes();
            RunCoroutines(false);
            ForEachRunning("LateUpdate");
            RunCoroutines(true);
            EndOfFrame();
            Input.EndFrame();
        }

        static void ForEachRunning(string message)
        {
            foreach (var b in behaviours.ToList())
                if (b is MonoBehaviour mb && mb.started && !mb.destroyed && mb.isActiveAndEnabled && FindMethod(mb.GetType(), message) != null)
                    Call(mb, message);
        }

        static void EndOfFrame()
        {
            foreach (var d in destroyQueue.ToList())
            {
                if (d.Value > Time.time) continue;
                destroyQueue.Remove(d);
                DestroyNow(d.Key);
            }
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                SceneManagement.SceneManager.Load(name);
            }
        }

        internal static void UnloadScene()
        {
            foreach (var g in sceneObjects.ToList())
                if (!g.destroyed && g.transform.parent == null && !g.keepOnLoad) DestroyNow(g);
            destroyQueue.RemoveAll(d => !Object.IsAlive(d.Key));
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            // Objects that are neither game objects nor components are returned as they are, so
            // both sides share one instance; Unity's Instantiate gives a new copy of such an
            // object.
            if (srcGo == null) return original;
            var map = new Dictionary<Object, Object>();
            deferAwake++;
            GameObject clone;
            try
            {
                clone = CloneTree(srcGo, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
                clone.name = srcGo.name + "(Clone)";
                var t = clone.transform;
                if (parent != null)
                {
                    t.parentT = parent;
                    parent.children.Add(t);
                    if (worldPositionStays && position == null) { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
                }
                if (position != null) t.position = position.Value;
                if (rotation != null) t.rotation = rotation.Value;
            }
            finally { deferAwake--; }
            Awaken(clone);
            return original is GameObject ? clone : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeSelfFlag = src.activeSelfFlag;
            var st = src.transform; var t = go.transform;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            ((RectTransform)t).sizeDelta = ((RectTransform)st).sizeDelta;
            map[src] = go; map[st] = t;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = go;
                go.components.Add(nc);
                if (nc is Behaviour b) behaviours.Add(b);
                map[c] = nc;
            }
            foreach (var child in st.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.parentT = t;
                t.children.Add(cc.transform);
            }
            return go;
        }

        static readonly HashSet<string> bookkeeping = new HashSet<string> { "id", "destroyed", "objectName", "go", "awoken", "started", "startQueued" };

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (var type = src.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                bool engine = type.Assembly == typeof(Object).Assembly;
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || bookkeeping.Contains(f.Name)) continue;
                    if (!engine && !(f.IsPublic && !f.IsNotSerialized || f.IsDefined(typeof(SerializeField), true))) continue;
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Events.UnityEventBase e: return e.CloneForInstance();
                case Array a:
                    var na = (Array)a.Clone();
                    for (int i = 0; i < na.Length; i++) na.SetValue(Remap(na.GetValue(i), map), i);
                    return na;
                case IList l when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var x in l) nl.Add(Remap(x, map));
                    return nl;
                // Other reference values are shared between the original and the clone; Unity
                // serializes them instead, so a [Serializable] class gets its own copy and a type
                // Unity does not serialize, such as a dictionary, keeps the clone's initializer
                // value.
                default: return value;
            }
        }

        // ---- reset ----

        internal static void Reset()
        {
            foreach (var g in sceneObjects.ToList()) if (!g.destroyed && g.transform.parent == null) DestroyNow(g);
            sceneObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            nextFrame.Clear();
            pendingScene = null;
            buildingPrefab = 0;
            deferAwake = 0;
            foreach (var h in resetHooks) h();
        }
    }
}
