// Stand-in for NGUI's tweens: UITweener with TweenAlpha, TweenScale and TweenPosition, on unscaled time.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves a value from `from` to `to` over `duration` seconds of unscaled time, after `delay`.
/// A tween runs only once Play() was called (a blank or scene tween that was never played stays still,
/// even while enabled); setting enabled = false pauses it and Play() resumes it. Once: at the end the
/// final value is set, the component disables itself, then onFinished runs. Loop wraps; PingPong goes
/// back and forth. Duration 0 snaps to the end at once (inside Play() when there is no delay).
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, Loop, PingPong }

    public Style style = Style.Once;
    public float delay = 0f;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    /// <summary>Shapes the movement (factor in, amount out); none means a straight line.</summary>
    public AnimationCurve animationCurve { get; set; }

    private const float Epsilon = 0.0001f;

    private bool mPlaying;      // Play() was called and the tween has not finished since
    private bool mStarted;      // the delay has begun counting (cleared by ResetToBeginning)
    private float mWaited;      // delay time counted so far
    private float mFactor;      // 0 = from, 1 = to
    private float mDirection = 1f;

    public void AddOnFinished(EventDelegate del)
    {
        onFinished.Add(del);
    }

    public void AddOnFinished(EventDelegate.Callback del)
    {
        onFinished.Add(new EventDelegate(del));
    }

    /// <summary>Back to the start: the value is set to `from` now and the delay counts again.</summary>
    public void ResetToBeginning()
    {
        mStarted = false;
        mWaited = 0f;
        mFactor = 0f;
        mDirection = 1f;
        Sample(0f);
    }

    /// <summary>Plays forward from where the tween is, and enables the component.</summary>
    public void Play()
    {
        mDirection = 1f;
        mPlaying = true;
        enabled = true;
        Advance(0f);
    }

    void Update()
    {
        if (mPlaying)
            Advance(Time.unscaledDeltaTime);
    }

    private void Advance(float dt)
    {
        if (!mStarted)
        {
            mStarted = true;
            mWaited = 0f;
        }
        if (mWaited < delay)
        {
            mWaited += dt;
            if (mWaited < delay)
                return;
            dt = mWaited - delay;
        }

        if (duration <= 0f)
            mFactor = mDirection > 0f ? 1f : 0f;
        else
            mFactor += mDirection * dt / duration;

        switch (style)
        {
            case Style.Once:
                if (duration <= 0f || (mDirection > 0f ? mFactor >= 1f - Epsilon : mFactor <= Epsilon))
                {
                    mFactor = mDirection > 0f ? 1f : 0f;
                    Sample(mFactor);
                    mPlaying = false;
                    enabled = false;
                    EventDelegate.Execute(onFinished);
                    return;
                }
                break;
            case Style.Loop:
                if (mFactor > 1f)
                    mFactor -= (float)System.Math.Floor(mFactor);
                break;
            case Style.PingPong:
                if (mFactor > 1f)
                {
                    mFactor = 2f - mFactor;
                    mDirection = -1f;
                }
                else if (mFactor < 0f)
                {
                    mFactor = -mFactor;
                    mDirection = 1f;
                }
                break;
        }
        Sample(mFactor);
    }

    private void Sample(float factor)
    {
        Apply(animationCurve != null ? animationCurve.Evaluate(factor) : factor);
    }

    /// <summary>Sets the driven value for an amount where 0 is `from` and 1 is `to`.</summary>
    protected abstract void Apply(float factor);

    protected static float Lerp(float a, float b, float t)
    {
        return a + (b - a) * t;
    }

    protected static Vector3 Lerp(Vector3 a, Vector3 b, float t)
    {
        return new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t));
    }
}

/// <summary>Fades the alpha of the widget or panel on its object.</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void Apply(float factor)
    {
        UIRect rect = GetComponent<UIRect>();
        if (rect == null)
            rect = GetComponent<UIWidget>();
        rect.alpha = Lerp(from, to, factor);
    }
}

/// <summary>Scales its object (transform.localScale).</summary>
public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void Apply(float factor)
    {
        transform.localScale = Lerp(from, to, factor);
    }
}

/// <summary>Moves its object (transform.localPosition).</summary>
public class TweenPosition : UITweener
{
    public Vector3 from = Vector3.zero;
    public Vector3 to = Vector3.zero;

    protected override void Apply(float factor)
    {
        transform.localPosition = Lerp(from, to, factor);
    }
}
