/*
 * Describes tweens as serializable settings objects and starts LeanTween value tweens from them on
 * a GameObject. Each description carries a duration, delay, easing and a finalize flag, and typed
 * subclasses add start and end values for floats, colors, 2D and 3D vectors, or a partly set 3D
 * target. The overloads that take a description multiply the duration by the shared static Scale
 * and forward to the overloads that take raw values. Those chain delay, easing and a completion
 * callback onto LeanTween.value. Further helpers cancel a tween by id, wrap one for coroutine
 * waits, and set a RawImage's alpha.
 */
using UnityEngine;
using ZalnoFen;
using LTR = LeanTweenType;

/// <summary>
/// Base settings shared by every tween description. It is serializable, so instances can be edited
/// as inspector fields.
/// </summary>
[System.Serializable]
public class LeanTweenDescription : System.ICloneable {
    /// <summary>
    /// Global multiplier applied to the duration only by the StartTween overloads that take a
    /// description. Delay is never scaled, and the raw-value overloads ignore Scale. E.g. Scale 0.5
    /// turns a 2 s duration into 1 s.
    /// </summary>
    public static float Scale { get => scale; set => scale = value; }

    /// <summary>
    /// Unscaled here; Scale is applied only when a description is passed to StartTween.
    /// </summary>
    public float duration;
    public float delay;
    public LTR ease = LTR.linear;
    /// <summary>
    /// When true, the completion callback calls the action once more with the exact end value. The
    /// final state is then the target, whatever value the last interpolated frame produced.
    /// </summary>
    public bool finalize = true;

    public LeanTweenDescription(float duration = 0f,
                                float delay = 0f,
                                LTR ease = LTR.linear,
                                bool finalize = true)
    {
        this.duration = duration;
        this.delay = delay;
        this.ease = ease;
        this.finalize = finalize;
    }
    /// <summary>
    /// Shallow copy that keeps the runtime subclass. Subclass start and end values are structs, so
    /// they are copied by value along with the rest.
    /// </summary>
    public object Clone() => this.MemberwiseClone();

    /// <summary>
    /// Static, so a single value is shared by all descriptions in the program.
    /// </summary>
    static float scale = 1f;
}

/// <summary>
/// Float start and end values, unpacked by the float StartTween overload that takes a description.
/// </summary>
[System.Serializable]
public class LeanTweenFloatDescription : LeanTweenDescription {
    public float from;
    public float to;

    public LeanTweenFloatDescription(float from,
                                     float to,
                                     float duration = 0f,
                                     float delay = 0f,
                                     LTR ease = LTR.linear,
                                     bool finalize = true) : 
            base(duration, delay, ease, finalize)
    {
        this.from = from;
        this.to = to;
    }
}


/// <summary>
/// Color start and end values; LeanTween interpolates between them, alpha included, through the
/// Color StartTween overload.
/// </summary>
[System.Serializable]
public class LeanTweenColorDescription : LeanTweenDescription {
    public Color from;
    public Color to;

    public LeanTweenColorDescription(Color from,
                                     Color to,
                                     float duration = 0f,
                                     float delay = 0f,
                                     LTR ease = LTR.linear,
                                     bool finalize = true) : 
            base(duration, delay, ease, finalize)
    {
        this.from = from;
        this.to = to;
    }
}

/// <summary>
/// Vector2 start and end values, unpacked by the Vector2 StartTween overload that takes a
/// description.
/// </summary>
[System.Serializable]
public class LeanTweenVector2Description : LeanTweenDescription {
    public Vector2 from;
    public Vector2 to;

    public LeanTweenVector2Description(Vector2 from,
                                     Vector2 to,
                                     float duration = 0f,
                                     float delay = 0f,
                                     LTR ease = LTR.linear,
                                     bool finalize = true) : 
            base(duration, delay, ease, finalize)
    {
        this.from = from;
        this.to = to;
    }
}

/// <summary>
/// Vector3 start and end values, unpacked by the Vector3 StartTween overload that takes a
/// description.
/// </summary>
[System.Serializable]
public class LeanTweenVector3Description : LeanTweenDescription {
    public Vector3 from;
    public Vector3 to;

    public LeanTweenVector3Description(Vector3 from,
                                     Vector3 to,
                                     float duration = 0f,
                                     float delay = 0f,
                                     LTR ease = LTR.linear,
                                     bool finalize = true) : 
            base(duration, delay, ease, finalize)
    {
        this.from = from;
        this.to = to;
    }
}

/// <summary>
/// Holds only a target, with no start value, and any of its axes may be left unset.
/// MaybeVector3.Mask fills unset axes from a given vector, e.g. target (unset, 5, unset) masked
/// over (1, 2, 3) gives (1, 5, 3).
/// </summary>
[System.Serializable]
public class LeanTweenMaybeVector3Description : LeanTweenDescription {
    public MaybeVector3 to;

    public LeanTweenMaybeVector3Description(MaybeVector3 to,
                                     float duration = 0f,
                                     float delay = 0f,
                                     LTR ease = LTR.linear,
                                     bool finalize = true) : 
            base(duration, delay, ease, finalize)
    {
        this.to = to;
    }
}

public static class LeanTweenExtensions {
    /// <summary>
    /// Ignores a null descriptor, so callers can cancel a tween field that was never started. With
    /// callComplete true, LeanTween runs the tween's completion callback, which for StartTween
    /// tweens includes the finalize step.
    /// </summary>
    public static void Cancel(this LTDescr desc, 
                              bool callComplete = false) 
    {
        if (desc == null) return;

        LeanTween.cancel(desc.id, callComplete);
    }

    /// <summary>
    /// Wraps the descriptor in a LeanTweenYieldInstruction so a coroutine can wait on the tween.
    /// </summary>
    public static LeanTweenYieldInstruction GetEnumerator(
            this LTDescr desc) => 
                new LeanTweenYieldInstruction(desc, true);


    // object startTween(object, startValue, endValue, duration, method to do with values)
    public static LTDescr StartTween(this GameObject gameObject,
                                     float from,
                                     float to,
                                     float duration,
                                     System.Action<float> action,
                                     float delay = 0f,
                                     LTR ease = LTR.linear,
                                     bool finalize = true,
                                     System.Action onComplete = null)
        => LeanTween.value(gameObject, action, from, to, duration)
                    .setDelay(delay)
                    .setEase(ease)
                    .setOnComplete(()=> {
                        // Runs when the tween ends. Finalize first pushes the exact end value, and
                        // then the caller's onComplete runs, so onComplete already sees the final
                        // state. E.g. for 0 to 1, the action gets interpolated values each frame
                        // and finally exactly 1.
                        if (finalize) {
                            action(to);
                        }
                        if (onComplete != null) {
                            onComplete();
                        }
                    });

    /// <summary>
    /// Unpacks a float description and scales only its duration. E.g. duration 2 with Scale 1.5
    /// runs 3 seconds, after an unscaled delay.
    /// </summary>
    public static LTDescr StartTween(
            this GameObject gameObject,
            LeanTweenFloatDescription desc,
            System.Action<float> action,
            System.Action onComplete = null) 
        => gameObject.StartTween(desc.from,
                                 desc.to,
                                 desc.duration * LeanTweenDescription.Scale,
                                 action,
                                 desc.delay,
                                 desc.ease,
                                 desc.finalize,
                                 onComplete);

    /// <summary>
    /// Color version of the same chain, with the action receiving the interpolated color each
    /// frame.
    /// </summary>
    public static LTDescr StartTween(this GameObject gameObject,
                                     Color from,
                                     Color to,
                                     float duration,
                                     System.Action<Color> action,
                                     float delay = 0f,
                                     LTR ease = LTR.linear,
                                     bool finalize = true,
                                     System.Action onComplete = null)
        => LeanTween.value(gameObject, action, from, to, duration)
                    .setDelay(delay)
                    .setEase(ease)
                    .setOnComplete(()=> {
                        // Same order as the float version: the exact end color first, then
                        // onComplete.
                        if (finalize) {
                            action(to);
                        }
                        if (onComplete != null) {
                            onComplete();
                        }
                    });

    /// <summary>
    /// Unpacks a color description; only the duration is multiplied by Scale.
    /// </summary>
    public static LTDescr StartTween(
            this GameObject gameObject,
            LeanTweenColorDescription desc,
            System.Action<Color> action,
            System.Action onComplete = null) 
        => gameObject.StartTween(desc.from,
                                 desc.to,
                                 desc.duration * LeanTweenDescription.Scale,
                                 action,
                                 desc.delay,
                                 desc.ease,
                                 desc.finalize,
                                 onComplete);

    /// <summary>
    /// Vector2 version of the same chain; both components are interpolated with the same easing.
    /// </summary>
    public static LTDescr StartTween(this GameObject gameObject,
                                     Vector2 from,
                                     Vector2 to,
                                     float duration,
                                     System.Action<Vector2> action,
                                     float delay = 0f,
                                     LTR ease = LTR.linear,
                                     bool finalize = true,
                                     System.Action onComplete = null)
        => LeanTween.value(gameObject, action, from, to, duration)
                    .setDelay(delay)
                    .setEase(ease)
                    .setOnComplete(()=> {
                        // Same order: the exact end vector first, then onComplete.
                        if (finalize) {
                            action(to);
                        }
                        if (onComplete != null) {
                            onComplete();
                        }
                    });

    /// <summary>
    /// Unpacks a Vector2 description; only the duration is multiplied by Scale.
    /// </summary>
    public static LTDescr StartTween(
            this GameObject gameObject,
            LeanTweenVector2Description desc,
            System.Action<Vector2> action,
            System.Action onComplete = null) 
        => gameObject.StartTween(desc.from,
                                 desc.to,
                                 desc.duration * LeanTweenDescription.Scale,
                                 action,
                                 desc.delay,
                                 desc.ease,
                                 desc.finalize,
                                 onComplete);
    

    /// <summary>
    /// Vector3 version of the same chain; all three components share one easing and duration.
    /// </summary>
    public static LTDescr StartTween(this GameObject gameObject,
                                     Vector3 from,
                                     Vector3 to,
                                     float duration,
                                     System.Action<Vector3> action,
                                     float delay = 0f,
                                     LTR ease = LTR.linear,
                                     bool finalize = true,
                                     System.Action onComplete = null)
        => LeanTween.value(gameObject, action, from, to, duration)
                    .setDelay(delay)
                    .setEase(ease)
                    .setOnComplete(()=> {
                        // Same order: the exact end vector first, then onComplete.
                        if (finalize) {
                            action(to);
                        }
                        if (onComplete != null) {
                            onComplete();
                        }
                    });

    /// <summary>
    /// Unpacks a Vector3 description; only the duration is multiplied by Scale.
    /// </summary>
    public static LTDescr StartTween(
            this GameObject gameObject,
            LeanTweenVector3Description desc,
            System.Action<Vector3> action,
            System.Action onComplete = null) 
        => gameObject.StartTween(desc.from,
                                 desc.to,
                                 desc.duration * LeanTweenDescription.Scale,
                                 action,
                                 desc.delay,
                                 desc.ease,
                                 desc.finalize,
                                 onComplete);

    /// <summary>Sets the image's alpha at once and keeps its RGB.</summary>
    public static UnityEngine.UI.RawImage LeanSetColorA(this UnityEngine.UI.RawImage image, float a) {
        // Color is a struct, so the change is made on a copy that must then be assigned back to
        // reach the image.
        Color c = image.color;
        c.a = a;
        image.color = c;
        // Returns the same image so calls can be chained.
        return image;
    }
}
