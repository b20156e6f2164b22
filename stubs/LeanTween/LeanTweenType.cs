// Stand-in for LeanTween's LeanTweenType (easing curves and loop kinds) with the easing math.
using System;

public enum LeanTweenType
{
    notUsed, linear,
    easeInQuad, easeOutQuad, easeInOutQuad,
    easeInCubic, easeOutCubic, easeInOutCubic,
    easeInQuart, easeOutQuart, easeInOutQuart,
    easeInQuint, easeOutQuint, easeInOutQuint,
    easeInSine, easeOutSine, easeInOutSine,
    easeInExpo, easeOutExpo, easeInOutExpo,
    easeInCirc, easeOutCirc, easeInOutCirc,
    easeInBounce, easeOutBounce, easeInOutBounce,
    easeInBack, easeOutBack, easeInOutBack,
    easeInElastic, easeOutElastic, easeInOutElastic,
    punch, once, clamp, pingPong, animationCurve
}

internal static class LeanTweenEasing
{
    /// <summary>Eased ratio for t in [0, 1]; exactly 0 at the start and 1 at the end (punch returns to 0).</summary>
    internal static float Evaluate(LeanTweenType type, float t)
    {
        if (type == LeanTweenType.punch)
        {
            // Here punch is a damped sine with two full swings that ends at 0. LeanTween itself
            // samples a fixed keyframed AnimationCurve for punch.
            return t >= 1f ? 0f : (float)(Math.Sin(t * Math.PI * 4.0) * (1.0 - t));
        }
        if (t <= 0f) return 0f;
        if (t >= 1f) return 1f;
        string name = type.ToString();
        if (name.StartsWith("easeInOut"))
        {
            string family = name.Substring(9);
            return t < 0.5f ? In(family, 2f * t) / 2f : 1f - In(family, 2f - 2f * t) / 2f;
        }
        if (name.StartsWith("easeIn")) return In(name.Substring(6), t);
        if (name.StartsWith("easeOut")) return 1f - In(name.Substring(7), 1f - t);
        // Here linear, notUsed, animationCurve and the loop kinds all ease linearly. LeanTween
        // evaluates animationCurve with a curve passed to setEase, which this stub's LTDescr
        // cannot take.
        return t;
    }

    // The "in" curve of each family; "out" and "in-out" are mirrored from it.
    static float In(string family, float t)
    {
        double x = t;
        switch (family)
        {
            case "Quad": return t * t;
            case "Cubic": return t * t * t;
            case "Quart": return t * t * t * t;
            case "Quint": return t * t * t * t * t;
            case "Sine": return (float)(1.0 - Math.Cos(x * Math.PI / 2.0));
            case "Expo": return t <= 0f ? 0f : (float)Math.Pow(2.0, 10.0 * x - 10.0);
            case "Circ": return (float)(1.0 - Math.Sqrt(Math.Max(0.0, 1.0 - x * x)));
            case "Back": return (float)(2.70158 * x * x * x - 1.70158 * x * x);
            case "Elastic": return (float)(-Math.Pow(2.0, 10.0 * x - 10.0) * Math.Sin((10.0 * x - 10.75) * (2.0 * Math.PI / 3.0)));
            case "Bounce": return 1f - BounceOut(1f - t);
        }
        return t;
    }

    static float BounceOut(float t)
    {
        const float n = 7.5625f, d = 2.75f;
        if (t < 1f / d) return n * t * t;
        if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
        if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }
}
