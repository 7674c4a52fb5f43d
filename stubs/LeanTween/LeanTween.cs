// Stand-in for the LeanTween tween library (global namespace): LeanTween, LTDescr, LTBezierPath and
// LeanTweenType, with the calls the scripts make. Tweens really move, scale and fade their objects
// over scaled engine time with their easing; a hidden driver object updates them every frame.
// A tween starts on the frame after it is made (reading its start value then), ends exactly on its
// target value, and is dropped when its object is destroyed or LeanTween.cancel names the object.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType { linear, easeInCubic, easeInOutCubic, easeOutQuart, easeInBack, easeOutBack }

/// <summary>
/// A chain of cubic Bezier curves. Points come in groups of four: start, end control, start
/// control, end; consecutive curves share their end and start point in the array.
/// Speed along the path is even: a ratio is mapped to the curves by their lengths.
/// </summary>
public class LTBezierPath
{
    readonly Vector3[] pts;
    readonly float[] lengths;
    readonly float total;

    public LTBezierPath(Vector3[] pts)
    {
        if (pts == null || pts.Length < 4 || pts.Length % 4 != 0)
            throw new ArgumentException("LTBezierPath: the point count must be a multiple of four");
        this.pts = pts;
        lengths = new float[pts.Length / 4];
        for (int c = 0; c < lengths.Length; c++)
        {
            Vector3 prev = Curve(c, 0f);
            for (int i = 1; i <= 30; i++)
            {
                Vector3 p = Curve(c, i / 30f);
                lengths[c] += Vector3.Distance(prev, p);
                prev = p;
            }
            total += lengths[c];
        }
    }

    Vector3 Curve(int c, float t)
    {
        Vector3 a = pts[c * 4], endCtrl = pts[c * 4 + 1], startCtrl = pts[c * 4 + 2], b = pts[c * 4 + 3];
        float u = 1f - t;
        return a * (u * u * u) + startCtrl * (3f * u * u * t) + endCtrl * (3f * u * t * t) + b * (t * t * t);
    }

    internal Vector3 point(float ratio)
    {
        ratio = Mathf.Clamp01(ratio);
        if (ratio >= 1f) return pts[pts.Length - 1];
        float along = ratio * total;
        for (int c = 0; c < lengths.Length; c++)
        {
            if (along <= lengths[c] || c == lengths.Length - 1)
                return Curve(c, lengths[c] <= 0f ? 1f : Mathf.Clamp01(along / lengths[c]));
            along -= lengths[c];
        }
        return pts[pts.Length - 1];
    }
}

/// <summary>One running tween: what it changes, from where to where, how long, with what easing.</summary>
public class LTDescr
{
    internal readonly GameObject owner;
    readonly Func<Vector3> read;
    readonly Action<Vector3> write;
    readonly LTBezierPath path;
    readonly Vector3 to;
    readonly float duration;
    readonly int madeInFrame;
    Vector3 from;
    bool started;
    float passed;
    bool pingPong, backwards;
    LeanTweenType ease = LeanTweenType.linear;

    internal LTDescr(GameObject owner, Func<Vector3> read, Action<Vector3> write, Vector3 to, float time, LTBezierPath path = null)
    {
        this.owner = owner;
        this.read = read;
        this.write = write;
        this.to = to;
        this.path = path;
        duration = Math.Max(0f, time);
        madeInFrame = Time.frameCount;
    }

    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
    public LTDescr setEaseInBack() => setEase(LeanTweenType.easeInBack);
    public LTDescr setEaseOutBack() => setEase(LeanTweenType.easeOutBack);
    public LTDescr setEaseOutQuart() => setEase(LeanTweenType.easeOutQuart);
    public LTDescr setEaseInOutCubic() => setEase(LeanTweenType.easeInOutCubic);

    /// <summary>Goes to the target and back again, forever (until cancelled or the object goes).</summary>
    public LTDescr setLoopPingPong() { pingPong = true; return this; }

    internal static float Ease(LeanTweenType type, float t)
    {
        const float c1 = 1.70158f, c3 = c1 + 1f;
        switch (type)
        {
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 3) / 2f;
            case LeanTweenType.easeOutQuart: return 1f - (float)Math.Pow(1f - t, 4);
            case LeanTweenType.easeInBack: return c3 * t * t * t - c1 * t * t;
            case LeanTweenType.easeOutBack: { float u = t - 1f; return 1f + c3 * u * u * u + c1 * u * u; }
            default: return t;
        }
    }

    void Apply(float ratio)
    {
        if (path != null) write(path.point(ratio));
        else write(ratio >= 1f ? to : ratio <= 0f ? from : from + (to - from) * Ease(ease, ratio));
    }

    /// <summary>Advances by dt seconds; false once the tween has ended (after writing its target).</summary>
    internal bool Update(float dt)
    {
        if (!owner) return false;
        if (Time.frameCount == madeInFrame) return true;
        if (!started) { started = true; from = path != null ? Vector3.zero : read(); }
        passed += dt;
        bool end = passed >= duration - 1e-4f;
        if (!pingPong)
        {
            Apply(end ? 1f : passed / duration);
            return !end;
        }
        if (duration <= 0f) { Apply(1f); return true; }
        if (end)
        {
            Apply(backwards ? 0f : 1f);
            passed = Math.Max(0f, passed - duration);
            backwards = !backwards;
            return true;
        }
        Apply(backwards ? 1f - passed / duration : passed / duration);
        return true;
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static GameObject driver;

    /// <summary>The hidden object whose Update advances every tween once a frame.</summary>
    sealed class TweenDriver : MonoBehaviour
    {
        void Update()
        {
            foreach (var t in tweens.ToArray())
                if (tweens.Contains(t) && !t.Update(Time.deltaTime)) tweens.Remove(t);
        }
    }

    static LeanTween()
    {
        EngineLoop.resetHooks.Add(() => { tweens.Clear(); driver = null; });
    }

    static LTDescr Add(LTDescr tween)
    {
        if (!driver)
        {
            driver = new GameObject("~LeanTween");
            driver.isPrefab = false;
            EngineLoop.Register(driver);
            var mb = driver.AddComponent<TweenDriver>();
            mb.awoken = true;
            UnityEngine.Object.DontDestroyOnLoad(driver);
        }
        tweens.Add(tween);
        return tween;
    }

    static void SetAlpha(ref Color c, float a) { c = new Color(c.r, c.g, c.b, a); }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        var t = gameObject.transform;
        return Add(new LTDescr(gameObject, () => t.position, v => t.position = v, to, time));
    }

    /// <summary>A UI element moves in its parent's (canvas) coordinates, as anchored positions do.</summary>
    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time)
    {
        return Add(new LTDescr(rectTrans.gameObject, () => rectTrans.localPosition, v => rectTrans.localPosition = v, to, time));
    }

    public static LTDescr move(GameObject gameObject, LTBezierPath to, float time)
    {
        var t = gameObject.transform;
        return Add(new LTDescr(gameObject, () => t.position, v => t.position = v, Vector3.zero, time, to));
    }

    public static LTDescr moveY(GameObject gameObject, float to, float time)
    {
        var t = gameObject.transform;
        return Add(new LTDescr(gameObject, () => new Vector3(t.position.y, 0, 0),
            v => t.position = new Vector3(t.position.x, v.x, t.position.z), new Vector3(to, 0, 0), time));
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        var t = gameObject.transform;
        return Add(new LTDescr(gameObject, () => t.localScale, v => t.localScale = v, to, time));
    }

    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time) => scale(rectTrans.gameObject, to, time);

    /// <summary>Fades the SpriteRenderers of the object and its children.</summary>
    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        return Add(new LTDescr(gameObject,
            () => { var r = gameObject.GetComponentsInChildren<SpriteRenderer>(true); return new Vector3(r.Length > 0 ? r[0].color.a : 1f, 0, 0); },
            v => { foreach (var r in gameObject.GetComponentsInChildren<SpriteRenderer>(true)) SetAlpha(ref r.color, v.x); },
            new Vector3(to, 0, 0), time));
    }

    /// <summary>Fades the UI graphics (images, texts) of the element and its children.</summary>
    public static LTDescr alpha(RectTransform rectTrans, float to, float time)
    {
        var go = rectTrans.gameObject;
        return Add(new LTDescr(go,
            () => { var g = go.GetComponentsInChildren<Graphic>(true); return new Vector3(g.Length > 0 ? g[0].color.a : 1f, 0, 0); },
            v => { foreach (var g in go.GetComponentsInChildren<Graphic>(true)) SetAlpha(ref g.color, v.x); },
            new Vector3(to, 0, 0), time));
    }

    /// <summary>Fades the UI Text on the element.</summary>
    public static LTDescr alphaText(RectTransform rectTransform, float to, float time)
    {
        var go = rectTransform.gameObject;
        return Add(new LTDescr(go,
            () => { var x = go.GetComponent<Text>(); return new Vector3(x != null ? x.color.a : 1f, 0, 0); },
            v => { var x = go.GetComponent<Text>(); if (x != null) SetAlpha(ref x.color, v.x); },
            new Vector3(to, 0, 0), time));
    }

    /// <summary>Stops every tween on the object where it stands; no completion.</summary>
    public static void cancel(GameObject gameObject)
    {
        tweens.RemoveAll(t => (object)t.owner == gameObject);
    }
}
