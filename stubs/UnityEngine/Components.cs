// Stand-in for the Unity engine (UnityEngine): 2-D physics (motion only; contacts come from the
// host through Engine.Contact), and the rendering, animation and audio components as plain holders
// of their values. Sprites, clips, fonts and materials are blank objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
    }

    public static class Physics2D
    {
        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);

        static (int, int) Key(Collider2D a, Collider2D b) => a.id < b.id ? (a.id, b.id) : (b.id, a.id);

        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
        {
            if (a == null || b == null) return;
            if (ignore) ignored.Add(Key(a, b)); else ignored.Remove(Key(a, b));
        }

        public static bool GetIgnoreCollision(Collider2D a, Collider2D b) => ignored.Contains(Key(a, b));

        /// <summary>Moves every simulated dynamic body by its velocity under gravity.</summary>
        internal static void Simulate(float dt)
        {
            if (dt <= 0) return;
            foreach (var g in EngineLoop.SceneObjects())
            {
                if (!g.activeInHierarchy) continue;
                foreach (var rb in g.components.OfType<Rigidbody2D>())
                {
                    // Kinematic bodies stay where they are here, though Unity moves a kinematic
                    // body by its velocity without applying gravity.
                    if (rb.destroyed || rb.isKinematic || !rb.simulated || rb.bodyType == RigidbodyType2D.Static) continue;
                    // Drag, constraints and colliders have no effect here; Unity's solver applies
                    // linear and angular drag, holds constrained axes and resolves contacts.
                    rb.velocity += gravity * rb.gravityScale * dt;
                    var t = rb.transform;
                    t.position += (Vector3)(rb.velocity * dt);
                    if (rb.angularVelocity != 0 && !rb.freezeRotation)
                        t.rotation = t.rotation * Quaternion.Euler(0, 0, rb.angularVelocity * dt);
                }
            }
        }

        internal static void Reset() { ignored.Clear(); gravity = new Vector2(0, -9.81f); }
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float mass = 1f;
        public float gravityScale = 1f;
        public float drag, angularDrag;
        public bool simulated = true;
        public bool freezeRotation;
        public RigidbodyConstraints2D constraints;
        RigidbodyType2D type;

        public RigidbodyType2D bodyType { get => type; set => type = value; }
        public bool isKinematic { get => type == RigidbodyType2D.Kinematic; set => type = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public Vector2 position { get => transform.position; set => transform.position = value; }
        public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0, 0, value); }

        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (isKinematic) return;
            float m = mass <= 0 ? 1f : mass;
            velocity += mode == ForceMode2D.Impulse ? force / m : force * Time.fixedDeltaTime / m;
        }

        public void AddTorque(float torque) { if (!isKinematic) angularVelocity += torque * Time.fixedDeltaTime / (mass <= 0 ? 1f : mass); }
        /// <summary>
        /// Moves the transform at once; Unity moves the body during the next physics step.
        /// </summary>
        public void MovePosition(Vector2 p) { position = p; }
        public void Sleep() { }
        public void WakeUp() { }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    }

    public sealed class CircleCollider2D : Collider2D { public float radius = 0.5f; }
    public sealed class BoxCollider2D : Collider2D { public Vector2 size = Vector2.one; }
    public sealed class PolygonCollider2D : Collider2D { }
    public sealed class CapsuleCollider2D : Collider2D { public Vector2 size = Vector2.one; }
    public sealed class EdgeCollider2D : Collider2D { }

    public class Collision2D
    {
        internal Collision2D(Collider2D other, Collider2D own) { collider = other; otherCollider = own; }
        public Collider2D collider { get; }
        public Collider2D otherCollider { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody2D rigidbody => collider.attachedRigidbody;
        public Vector2 relativeVelocity => (rigidbody ? rigidbody.velocity : Vector2.zero) - (otherCollider.attachedRigidbody ? otherCollider.attachedRigidbody.velocity : Vector2.zero);
    }

    public class Joint2D : Behaviour { public Rigidbody2D connectedBody; public bool enableCollision; public float breakForce = float.PositiveInfinity; }
    public sealed class HingeJoint2D : Joint2D { public bool useLimits; }
    public sealed class FixedJoint2D : Joint2D { }
    public sealed class SpringJoint2D : Joint2D { }
    public sealed class DistanceJoint2D : Joint2D { }

    // ---- assets: blank objects ----

    public class Texture : Object { public int width = 1, height = 1; }

    public enum TextureFormat { DXT1, DXT5, RGBA32, ARGB32, RGB24 }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        internal byte[] data = new byte[0];
        /// <summary>
        /// Any bytes succeed and the width and height stay as they were; Unity resizes the texture
        /// to the decoded image and returns false for data it cannot decode.
        /// </summary>
        public bool LoadImage(byte[] bytes) { data = bytes ?? new byte[0]; return true; }
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture?.name ?? "" };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
    }

    public sealed class Material : Object
    {
        public Vector2 mainTextureScale;
        public Vector2 mainTextureOffset;
        public Color color = Color.white;
        public Texture mainTexture;

        public Material() { }
        public Material(Material source) { name = source.name; mainTextureScale = source.mainTextureScale; mainTextureOffset = source.mainTextureOffset; color = source.color; mainTexture = source.mainTexture; }
    }

    public sealed class Font : Object { }
    public sealed class AudioClip : Object { public float length = 1f; }
    /// <summary>
    /// Always gives a new shader; Unity returns null for a shader name it cannot find.
    /// </summary>
    public sealed class Shader : Object { public static Shader Find(string name) => new Shader { name = name }; }

    // ---- rendering ----

    public class Renderer : Component
    {
        public bool enabled = true;
        Material shared = new Material(), own;
        public Material sharedMaterial { get => shared; set => shared = value; }
        /// <summary>As in Unity, the first read gives the renderer its own copy of the shared material; the copy lives until destroyed.</summary>
        public Material material { get { if (shared != null && !ReferenceEquals(shared, own)) shared = own = new Material(shared); return shared; } set => shared = value; }
        public int sortingOrder;
        public string sortingLayerName = "Default";
        /// <summary>
        /// True whenever the renderer is enabled on an active object; in Unity it is true only
        /// while some camera sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        public bool useWorldSpace = true;
        public float startWidth, endWidth;
        public Color startColor, endColor;
        internal Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, Math.Max(0, value)); }
        public void SetVertexCount(int count) { positionCount = count; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetPosition(int index, Vector3 p) { if (index >= 0 && index < points.Length) points[index] = p; }
        public Vector3 GetPosition(int index) => points[index];
        public void SetColors(Color a, Color b) { startColor = a; endColor = b; }
    }

    public sealed class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public Font font;
        public int fontSize;
        public float characterSize = 1f;
    }

    public sealed class Animator : Behaviour
    {
        public float speed = 1f;
        internal readonly List<string> played = new List<string>();
        public void Play(string state) { played.Add(state); }
        public void Play(string state, int layer) { played.Add(state); }
        public void Play(string state, int layer, float time) { played.Add(state); }
        public void SetTrigger(string name) { played.Add(name); }
        /// <summary>
        /// These setters keep nothing, so the value cannot be read back; Unity stores the parameter
        /// for the controller and for GetBool, GetFloat and GetInteger.
        /// </summary>
        public void SetBool(string name, bool value) { }
        public void SetFloat(string name, float value) { }
        public void SetInteger(string name, int value) { }
        public void Rebind() { }
    }

    public sealed class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Always returns true and stays playing until Stop; Unity returns false when there is no
        /// clip to play and stops when the clip ends.
        /// </summary>
        public bool Play() { isPlaying = true; return true; }
        public bool Play(string name) { isPlaying = true; return true; }
        public void Stop() { isPlaying = false; }
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Clear() { }
    }

    /// <summary>Holds its clip and volume; Play records that the clip would sound (audible when volume and mute allow).</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop, mute, playOnAwake = true;
        public bool isPlaying { get; private set; }
        internal int playCount;
        /// <summary>
        /// isPlaying stays true until Stop or Pause; in Unity it turns false when a clip that does
        /// not loop reaches its end.
        /// </summary>
        public void Play() { isPlaying = true; playCount++; }
        /// <summary>
        /// The delay is ignored and the clip starts at once.
        /// </summary>
        public void PlayDelayed(float delay) { Play(); }
        public void PlayOneShot(AudioClip c) { playCount++; }
        public void PlayOneShot(AudioClip c, float volumeScale) { playCount++; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = true; }
    }

    public sealed class AudioListener : Behaviour { public static float volume { get; set; } = 1f; }
}
