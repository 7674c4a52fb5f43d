// Stand-in for the Unity engine (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems): the
// UI components hold their values; a Button's onClick runs its listeners when the host clicks it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Listeners wired while a scene or prefab is built stand for the editor's persistent ones: an
    /// Instantiate clone gets its own event holding those, not the listeners added at run time.
    /// </summary>
    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase CloneForInstance();
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>(), persistent = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); if (EngineLoop.Building) persistent.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        /// <summary>
        /// This also drops listeners added while building, which Unity keeps as persistent
        /// listeners; here they stay in the persistent list and come back only in Instantiate
        /// clones.
        /// </summary>
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
        internal int Count => listeners.Count;
        internal override UnityEventBase CloneForInstance()
        {
            var e = (UnityEvent)Activator.CreateInstance(GetType(), true);
            e.listeners.AddRange(persistent); e.persistent.AddRange(persistent);
            return e;
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>(), persistent = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); if (EngineLoop.Building) persistent.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg) { foreach (var l in listeners.ToArray()) l(arg); }
        internal override UnityEventBase CloneForInstance()
        {
            var e = (UnityEvent<T0>)Activator.CreateInstance(GetType(), true);
            e.listeners.AddRange(persistent); e.persistent.AddRange(persistent);
            return e;
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
        public Material material;
        /// <summary>
        /// Sets the alpha on color at once and ignores duration and ignoreTimeScale; Unity fades
        /// the CanvasRenderer's alpha over time and leaves color unchanged.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { color = new Color(color.r, color.g, color.b, alpha); }
        public void SetNativeSize() { }
    }

    public class MaskableGraphic : Graphic { }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
        public float fillAmount = 1f;
        public bool preserveAspect;
    }

    public class RawImage : MaskableGraphic { public Texture texture; }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        /// <summary>
        /// Unity's getter returns only targetGraphic as Image; the GetComponent fallback exists
        /// only in this stub.
        /// </summary>
        public Image image { get => targetGraphic as Image ?? GetComponent<Image>(); set => targetGraphic = value; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public bool isOn;
        public ToggleEvent onValueChanged = new ToggleEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public float minValue;
        public float maxValue = 1f;
        public bool wholeNumbers;
        float sliderValue;
        public SliderEvent onValueChanged = new SliderEvent();
        public float value
        {
            get => sliderValue;
            // Setting value never invokes onValueChanged here, unlike Unity's Slider, which raises
            // it when the value changes.
            set { float v = Mathf.Clamp(value, minValue, maxValue); if (wholeNumbers) v = (float)Math.Round(v); sliderValue = v; }
        }
        public float normalizedValue => maxValue == minValue ? 0 : (value - minValue) / (maxValue - minValue);
    }

    public class InputField : Selectable
    {
        public string text = "";
        public int characterLimit;
        public Text textComponent;
    }

    public class ScrollRect : Behaviour
    {
        public RectTransform content;
        public bool horizontal = true, vertical = true;
        float h, v;
        public float horizontalNormalizedPosition { get => h; set => h = Mathf.Clamp01(value); }
        public float verticalNormalizedPosition { get => v; set => v = Mathf.Clamp01(value); }
    }

    public class Scrollbar : Selectable { public float value; public float size; }
    public class Mask : Behaviour { }
    public class Outline : Behaviour { public Color effectColor; }
    public class Shadow : Behaviour { public Color effectColor; }
    public class LayoutElement : Behaviour { }
    public class HorizontalLayoutGroup : Behaviour { }
    public class VerticalLayoutGroup : Behaviour { }
    public class GridLayoutGroup : Behaviour { }
    public class ContentSizeFitter : Behaviour { }
    public class CanvasScaler : Behaviour { }
    public class GraphicRaycaster : Behaviour { }
}

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder;
        public Camera worldCamera;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        static readonly EventSystem standIn = new EventSystem();
        /// <summary>Set by the host: whether the pointer is over a UI element (false unless said so).</summary>
        public static bool pointerOverUI;
        /// <summary>
        /// Always the same instance, even when the scene has no EventSystem; Unity gives null then.
        /// </summary>
        public static EventSystem current => standIn;
        public bool IsPointerOverGameObject() => pointerOverUI;
        public bool IsPointerOverGameObject(int pointerId) => pointerOverUI;
    }
}
