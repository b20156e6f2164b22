// Stand-in for LeanTween's LTDescr: one tween (never pooled, so its id stays with it) and its fluent setters.
using System;
using UnityEngine;

public class LTDescr
{
    public int id { get; private set; }

    internal GameObject owner;
    internal float time;
    internal float delay;
    internal float passed;
    internal bool started;
    internal bool active = true;
    internal bool unscaled;
    internal bool twelveFps;
    internal float lastShown = -1f;
    internal int loopsLeft;            // extra runs after the current one; negative = forever
    internal LeanTweenType loopType = LeanTweenType.once;
    internal bool reversed;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal readonly float[] from = new float[4];
    internal readonly float[] to = new float[4];
    internal readonly float[] cur = new float[4];
    internal Func<float[]> readStart;  // reads the target's value when the tween starts (after the delay)
    internal Action<float[]> apply;
    internal Action<float> onUpdateFloat;
    internal Action onComplete;
    internal Action onStart;

    internal LTDescr(int id, GameObject owner, float time)
    {
        this.id = id;
        this.owner = owner;
        this.time = time;
    }

    public LTDescr setEase(LeanTweenType easeType)
    {
        ease = easeType;
        return this;
    }

    public LTDescr setDelay(float delay)
    {
        this.delay = delay;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        onUpdateFloat = onUpdate;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setOnStart(Action onStart)
    {
        this.onStart = onStart;
        return this;
    }

    public LTDescr setIgnoreTimeScale(bool useUnScaledTime)
    {
        unscaled = useUnScaledTime;
        return this;
    }

    public LTDescr setUseEstimatedTime(bool useEstimatedTime)
    {
        unscaled = useEstimatedTime;
        return this;
    }

    /// <summary>The game's own addition: the shown value only changes every 1/12 s of the tween's time.</summary>
    public LTDescr setUseTwelveFps(bool useTwelveFps)
    {
        twelveFps = useTwelveFps;
        return this;
    }

    /// <summary>Total number of runs (1 = once); negative repeats forever.</summary>
    public LTDescr setRepeat(int repeat)
    {
        loopsLeft = repeat < 0 ? -1 : Math.Max(0, repeat - 1);
        if (loopType == LeanTweenType.once && loopsLeft != 0) loopType = LeanTweenType.clamp;
        return this;
    }

    /// <summary>once, clamp (restart from the start) or pingPong (each run goes back the other way).</summary>
    public LTDescr setLoopType(LeanTweenType loopType)
    {
        this.loopType = loopType;
        return this;
    }

    /// <summary>Advances by dt; returns true when the tween has finished all its runs.</summary>
    internal bool Advance(float dt)
    {
        if (!started)
        {
            if (delay > 0f)
            {
                delay -= dt;
                if (delay > 0f) return false;
                dt = -delay;
                delay = 0f;
            }
            started = true;
            if (readStart != null) Array.Copy(readStart(), from, 4);
            onStart?.Invoke();
            if (!active) return false;
        }
        passed += dt;
        bool runDone = passed >= time;
        float shown = runDone ? time : passed;
        if (twelveFps && !runDone)
        {
            shown = Mathf.Floor(passed / LeanTween.TwelveFpsStep) * LeanTween.TwelveFpsStep;
            if (shown == lastShown) return false;
        }
        lastShown = shown;
        Apply(time > 0f ? Math.Min(shown / time, 1f) : 1f);
        if (!runDone) return false;
        if (loopsLeft == 0 || loopType == LeanTweenType.once) return true;
        if (loopsLeft > 0) loopsLeft--;
        passed = time > 0f ? passed - time : 0f;
        lastShown = -1f;
        if (loopType == LeanTweenType.pingPong) reversed = !reversed;
        return false;
    }

    void Apply(float ratio)
    {
        float e = LeanTweenEasing.Evaluate(ease, ratio);
        float[] a = reversed ? to : from;
        float[] b = reversed ? from : to;
        for (int i = 0; i < 4; i++)
        {
            cur[i] = e == 1f ? b[i] : a[i] + (b[i] - a[i]) * e;
        }
        apply?.Invoke(cur);
        onUpdateFloat?.Invoke(cur[0]);
    }
}
