// Stand-in for LeanTween's LTDescr: one running tween or delayed call, set up by chained calls and
// advanced by LeanTween each frame.
using System;
using UnityEngine;

/// <summary>
/// A tween: after its delay it runs for its time, easing a value from its start to its end, calls
/// its update callbacks and, at the end, its completion callback.
/// </summary>
public class LTDescr
{
    /// <summary>Called once when the tween ends (not when it is cancelled).</summary>
    public Action onComplete;

    /// <summary>True while the tween is running or waiting on its delay.</summary>
    public bool toggle;

    /// <summary>The easing curve applied to the tween's progress.</summary>
    public LeanTweenType tweenType = LeanTweenType.linear;

    /// <summary>The target's RectTransform, when the target has one.</summary>
    public RectTransform ltRect;

    private int mId;
    private GameObject mTarget;
    private float mTime;
    private float mDelay;
    private float mPassed;
    private bool mStarted;
    private int mLoopCount;
    private Action mOnStart;
    private Action mBegin;
    private Action<float> mApply;
    private Action<float> mOnUpdateFloat;
    private Action<Color> mOnUpdateColor;

    public LTDescr()
    {
    }

    internal LTDescr(int id_, GameObject target, float time)
    {
        mId = id_;
        mTarget = target;
        mTime = time;
        toggle = true;
        ltRect = target != null ? target.transform as RectTransform : null;
    }

    /// <summary>The tween's unique id, which LeanTween.description and cancel take.</summary>
    public int id
    {
        get { return mId; }
    }

    internal GameObject Target
    {
        get { return mTarget; }
    }

    /// <summary>Stops the tween without calling its completion callback.</summary>
    public LTDescr cancel()
    {
        LeanTween.Remove(this);
        return this;
    }

    public LTDescr setEase(LeanTweenType ease)
    {
        tweenType = ease;
        return this;
    }

    /// <summary>Seconds to wait before the tween starts.</summary>
    public LTDescr setDelay(float delay)
    {
        mDelay = delay;
        return this;
    }

    public LTDescr setOnComplete(Action callback)
    {
        onComplete = callback;
        return this;
    }

    /// <summary>Called when the tween starts, after its delay.</summary>
    public LTDescr setOnStart(Action callback)
    {
        mOnStart = callback;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> callback)
    {
        mOnUpdateFloat = callback;
        return this;
    }

    public LTDescr setOnUpdate(Action<Color> callback)
    {
        mOnUpdateColor = callback;
        return this;
    }

    /// <summary>How many times the tween runs; -1 repeats it forever.</summary>
    public LTDescr setRepeat(int repeat)
    {
        mLoopCount = repeat;
        return this;
    }

    /// <summary>Restarts the tween from its start each time it ends; forever unless setRepeat gives a count.</summary>
    public LTDescr setLoopClamp()
    {
        if (mLoopCount == 0)
        {
            mLoopCount = -1;
        }
        return this;
    }

    #region Set up by LeanTween
    internal void SetFloat(float from, float to)
    {
        mApply = e => { if (mOnUpdateFloat != null) mOnUpdateFloat(from + (to - from) * e); };
    }

    internal void SetVector2(Vector2 from, Vector2 to, Action<Vector2> onUpdate)
    {
        mApply = e => { if (onUpdate != null) onUpdate(Lerp(from, to, e)); };
    }

    internal void SetVector3(Vector3 from, Vector3 to, Action<Vector3> onUpdate)
    {
        mApply = e => { if (onUpdate != null) onUpdate(Lerp(from, to, e)); };
    }

    internal void SetColor(Color from, Color to)
    {
        mApply = e => { if (mOnUpdateColor != null) mOnUpdateColor(Lerp(from, to, e)); };
    }

    /// <summary>
    /// A tween of a property read when the tween starts (after its delay) and eased to <paramref name="to"/>.
    /// </summary>
    internal void SetProperty(Func<Vector3> get, Action<Vector3> set, Vector3 to)
    {
        mBegin = () =>
        {
            Vector3 from = get();
            mApply = e => set(Lerp(from, to, e));
        };
    }

    /// <summary>A tween of one float property read when the tween starts.</summary>
    internal void SetProperty(Func<float> get, Action<float> set, float to)
    {
        mBegin = () =>
        {
            float from = get();
            mApply = e => set(from + (to - from) * e);
        };
    }

    /// <summary>A tween of a colour property read when the tween starts.</summary>
    internal void SetProperty(Func<Color> get, Action<Color> set, Color to)
    {
        mBegin = () =>
        {
            Color from = get();
            mApply = e => set(Lerp(from, to, e));
        };
    }

    /// <summary>Moves along cubic bezier segments of four points each, sharing the time evenly.</summary>
    internal void SetPath(Vector3[] pts, Action<Vector3> set)
    {
        int segments = pts.Length / 4;
        mApply = e =>
        {
            if (segments == 0)
            {
                return;
            }
            float s = e * segments;
            int i = Math.Min(Math.Max((int)Math.Floor(s), 0), segments - 1);
            float t = s - i;
            float u = 1f - t;
            Vector3 p0 = pts[i * 4];
            Vector3 c0 = pts[i * 4 + 2];
            Vector3 c1 = pts[i * 4 + 1];
            Vector3 p1 = pts[i * 4 + 3];
            float a = u * u * u, b = 3f * u * u * t, c = 3f * u * t * t, d = t * t * t;
            set(new Vector3(
                a * p0.x + b * c0.x + c * c1.x + d * p1.x,
                a * p0.y + b * c0.y + c * c1.y + d * p1.y,
                a * p0.z + b * c0.z + c * c1.z + d * p1.z));
        };
    }
    #endregion

    /// <summary>
    /// Advances the tween by dt seconds; true when it has ended.
    /// </summary>
    internal bool Advance(float dt)
    {
        if (!mStarted)
        {
            if (mDelay > 0f)
            {
                mDelay -= dt;
                if (mDelay > 0f)
                {
                    return false;
                }
                dt = -mDelay;
                mDelay = 0f;
            }
            mStarted = true;
            if (mBegin != null)
            {
                mBegin();
            }
            if (mOnStart != null)
            {
                mOnStart();
            }
            if (!toggle)
            {
                return false;
            }
        }

        mPassed += dt;
        float ratio = mTime > 0f ? Math.Min(mPassed / mTime, 1f) : 1f;
        if (mApply != null)
        {
            mApply(Ease(tweenType, ratio));
        }
        if (ratio < 1f || !toggle)
        {
            return false;
        }
        if (mLoopCount < 0 || mLoopCount > 1)
        {
            if (mLoopCount > 0)
            {
                mLoopCount--;
            }
            mPassed = 0f;
            return false;
        }
        return true;
    }

    private static Vector2 Lerp(Vector2 a, Vector2 b, float t)
    {
        return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
    }

    private static Vector3 Lerp(Vector3 a, Vector3 b, float t)
    {
        return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
    }

    private static Color Lerp(Color a, Color b, float t)
    {
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }

    /// <summary>
    /// Maps linear progress t (0..1) through the easing curve; the back, elastic and spring curves
    /// overshoot.
    /// </summary>
    private static float Ease(LeanTweenType type, float t)
    {
        const float back = 1.70158f;
        double pi = Math.PI;
        switch (type)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return t * (2f - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case LeanTweenType.easeOutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
            case LeanTweenType.easeInQuart: return t * t * t * t;
            case LeanTweenType.easeOutQuart: return 1f - (float)Math.Pow(1f - t, 4);
            case LeanTweenType.easeInOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - 8f * (float)Math.Pow(1f - t, 4);
            case LeanTweenType.easeOutQuint: return 1f - (float)Math.Pow(1f - t, 5);
            case LeanTweenType.easeInSine: return 1f - (float)Math.Cos(t * pi / 2);
            case LeanTweenType.easeOutSine: return (float)Math.Sin(t * pi / 2);
            case LeanTweenType.easeInOutExpo:
                if (t <= 0f || t >= 1f) return t;
                return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2f : (2f - (float)Math.Pow(2, -20 * t + 10)) / 2f;
            case LeanTweenType.easeInCirc: return 1f - (float)Math.Sqrt(1f - t * t);
            case LeanTweenType.easeOutCirc: return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
            case LeanTweenType.easeInOutCirc:
                return t < 0.5f
                    ? (1f - (float)Math.Sqrt(1f - 4f * t * t)) / 2f
                    : ((float)Math.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f) / 2f;
            case LeanTweenType.easeInBounce: return 1f - Bounce(1f - t);
            case LeanTweenType.easeOutBounce: return Bounce(t);
            case LeanTweenType.easeInBack: return t * t * ((back + 1f) * t - back);
            case LeanTweenType.easeOutBack:
            {
                float u = t - 1f;
                return 1f + u * u * ((back + 1f) * u + back);
            }
            case LeanTweenType.easeInOutBack:
            {
                float s = back * 1.525f;
                return t < 0.5f
                    ? (2f * t) * (2f * t) * ((s + 1f) * 2f * t - s) / 2f
                    : ((2f * t - 2f) * (2f * t - 2f) * ((s + 1f) * (2f * t - 2f) + s) + 2f) / 2f;
            }
            case LeanTweenType.easeInOutElastic:
            {
                if (t <= 0f || t >= 1f) return t;
                double c = 2 * pi / 4.5;
                return t < 0.5f
                    ? (float)(-(Math.Pow(2, 20 * t - 10) * Math.Sin((20 * t - 11.125) * c)) / 2)
                    : (float)(Math.Pow(2, -20 * t + 10) * Math.Sin((20 * t - 11.125) * c) / 2 + 1);
            }
            case LeanTweenType.easeSpring:
                // A damped spring: overshoots the end and settles on it.
                return t >= 1f ? 1f : (float)(1 - Math.Cos(t * pi * 2.5) * Math.Pow(1 - t, 2.2) * (1 - t));
            default:
                return t;
        }
    }

    private static float Bounce(float t)
    {
        const float n = 7.5625f, d = 2.75f;
        if (t < 1f / d) return n * t * t;
        if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
        if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }
}
