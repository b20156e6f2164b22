// Stand-in for LeanTween's static LeanTween class: creates tweens, advances them once a frame, cancels and queries them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class LeanTween
{
    internal const float TwelveFpsStep = 1f / 12f;

    /// <summary>The game's own addition: this frame's scaled time in whole 1/12 s steps (0 on most frames at 60 fps).</summary>
    public static float dtTwelveFps;

    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static int nextId = 1;
    static int lastFrame = -1;
    static float twelveFpsAccumulator;
    static GameObject empty;

    /// <summary>A hidden object that owns tweens made without a GameObject.</summary>
    public static GameObject tweenEmpty
    {
        get
        {
            if (empty == null)
            {
                empty = new GameObject("~LeanTween");
                UnityEngine.Object.DontDestroyOnLoad(empty);
            }
            return empty;
        }
    }

    /// <summary>
    /// Not part of LeanTween's public API. EngineHooks.ResetTween calls it, together with
    /// Koreographer.ResetStatics, to drop every tween, restart the ids at 1 and clear the
    /// twelve-fps state.
    /// </summary>
    internal static void ResetStatics()
    {
        tweens.Clear();
        nextId = 1;
        lastFrame = -1;
        twelveFpsAccumulator = 0f;
        dtTwelveFps = 0f;
        empty = null;
    }

    /// <summary>Advances every tween by this frame's delta; runs at most once per frame (the frame loop and manual calls share it).</summary>
    public static void update()
    {
        if (lastFrame == Time.frameCount) return;
        lastFrame = Time.frameCount;
        twelveFpsAccumulator += Time.deltaTime;
        int steps = 0;
        while (twelveFpsAccumulator >= TwelveFpsStep)
        {
            twelveFpsAccumulator -= TwelveFpsStep;
            steps++;
        }
        dtTwelveFps = steps * TwelveFpsStep;

        foreach (LTDescr d in tweens.ToArray())
        {
            if (!d.active) continue;
            if (d.owner == null)
            {
                Remove(d);
                continue;
            }
            bool done;
            try
            {
                done = d.Advance(d.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                continue;
            }
            if (done && d.active) Finish(d, true);
        }
    }

    static void Remove(LTDescr d)
    {
        d.active = false;
        tweens.Remove(d);
    }

    static void Finish(LTDescr d, bool callComplete)
    {
        Remove(d);
        if (!callComplete || d.onComplete == null) return;
        try
        {
            d.onComplete();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    static LTDescr Add(GameObject owner, float time, Action<float[]> apply, Func<float[]> readStart = null)
    {
        // Ids here count up from 1 and are never reused. LeanTween's own ids combine a pooled slot
        // index with a reuse counter.
        var d = new LTDescr(nextId++, owner, time) { apply = apply, readStart = readStart };
        tweens.Add(d);
        return d;
    }

    static LTDescr AddFromTo(GameObject owner, float time, float[] from, float[] to, Action<float[]> apply)
    {
        LTDescr d = Add(owner, time, apply);
        Array.Copy(from, d.from, 4);
        Array.Copy(to, d.to, 4);
        return d;
    }

    // Targets that read their start value when the tween begins.
    static LTDescr AddTo(GameObject owner, float time, float[] to, Func<float[]> readStart, Action<float[]> apply)
    {
        LTDescr d = Add(owner, time, apply, readStart);
        Array.Copy(to, d.to, 4);
        return d;
    }

    static float[] F(float a, float b = 0f, float c = 0f, float d = 0f) => new[] { a, b, c, d };
    static float[] F(Vector3 v) => F(v.x, v.y, v.z);
    static float[] F(Color c) => F(c.r, c.g, c.b, c.a);
    static Vector3 V3(float[] v) => new Vector3(v[0], v[1], v[2]);
    static Color C(float[] v) => new Color(v[0], v[1], v[2], v[3]);

    // ---- value ----

    public static LTDescr value(float from, float to, float time)
    {
        return value(tweenEmpty, from, to, time);
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        return AddFromTo(gameObject, time, F(from), F(to), null);
    }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        return value(gameObject, from, to, time).setOnUpdate(callOnUpdate);
    }

    public static LTDescr value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time)
    {
        return AddFromTo(gameObject, time, F(from), F(to), v => callOnUpdate(C(v)));
    }

    public static LTDescr value(GameObject gameObject, Action<Vector2> callOnUpdate, Vector2 from, Vector2 to, float time)
    {
        return AddFromTo(gameObject, time, F(from.x, from.y), F(to.x, to.y), v => callOnUpdate(new Vector2(v[0], v[1])));
    }

    public static LTDescr value(GameObject gameObject, Action<Vector3> callOnUpdate, Vector3 from, Vector3 to, float time)
    {
        return AddFromTo(gameObject, time, F(from), F(to), v => callOnUpdate(V3(v)));
    }

    // ---- transforms ----

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        return AddTo(gameObject, time, F(to), () => F(gameObject.transform.position), v => gameObject.transform.position = V3(v));
    }

    /// <summary>Moves in x and y; z stays where it is at creation.</summary>
    public static LTDescr move(GameObject gameObject, Vector2 to, float time)
    {
        return move(gameObject, new Vector3(to.x, to.y, gameObject.transform.position.z), time);
    }

    /// <summary>Moves a RectTransform's anchoredPosition3D.</summary>
    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time)
    {
        return AddTo(rectTrans.gameObject, time, F(to), () => F(rectTrans.anchoredPosition3D), v => rectTrans.anchoredPosition3D = V3(v));
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        return AddTo(gameObject, time, F(to), () => F(gameObject.transform.localPosition), v => gameObject.transform.localPosition = V3(v));
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        return AddTo(gameObject, time, F(to), () => F(gameObject.transform.localPosition.x), v =>
        {
            Vector3 p = gameObject.transform.localPosition;
            gameObject.transform.localPosition = new Vector3(v[0], p.y, p.z);
        });
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        return AddTo(gameObject, time, F(to), () => F(gameObject.transform.localPosition.y), v =>
        {
            Vector3 p = gameObject.transform.localPosition;
            gameObject.transform.localPosition = new Vector3(p.x, v[0], p.z);
        });
    }

    /// <summary>Moves a RectTransform's anchoredPosition.y.</summary>
    public static LTDescr moveY(RectTransform rectTrans, float to, float time)
    {
        return AddTo(rectTrans.gameObject, time, F(to), () => F(rectTrans.anchoredPosition.y), v =>
        {
            Vector2 p = rectTrans.anchoredPosition;
            rectTrans.anchoredPosition = new Vector2(p.x, v[0]);
        });
    }

    /// <summary>Turns localEulerAngles to the target, each axis the short way round.</summary>
    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
    {
        float[] target = F(to);
        LTDescr d = AddTo(gameObject, time, target, null, v => gameObject.transform.localEulerAngles = V3(v));
        d.readStart = () =>
        {
            float[] start = F(gameObject.transform.localEulerAngles);
            for (int i = 0; i < 3; i++)
            {
                d.to[i] = start[i] + Mathf.DeltaAngle(start[i], target[i]);
            }
            return start;
        };
        return d;
    }

    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time)
    {
        return AddTo(rectTrans.gameObject, time, F(to), () => F(rectTrans.localScale), v => rectTrans.localScale = V3(v));
    }

    // ---- colour and alpha ----

    /// <summary>Fades the SpriteRenderers of the object and its children.</summary>
    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        return AddTo(gameObject, time, F(to), () =>
        {
            SpriteRenderer sr = gameObject.GetComponentInChildren<SpriteRenderer>(true);
            return F(sr != null ? sr.color.a : 1f);
        }, v =>
        {
            foreach (SpriteRenderer sr in gameObject.GetComponentsInChildren<SpriteRenderer>(true))
            {
                Color c = sr.color;
                c.a = v[0];
                sr.color = c;
            }
        });
    }

    /// <summary>Fades the UI Graphic (Image, RawImage, Text) on the RectTransform.</summary>
    public static LTDescr alpha(RectTransform rectTrans, float to, float time)
    {
        return GraphicTween(rectTrans.GetComponent<Graphic>(), rectTrans, time, F(0f, 0f, 0f, to), true);
    }

    public static LTDescr textAlpha(RectTransform rectTransform, float to, float time)
    {
        return GraphicTween(rectTransform.GetComponent<Text>(), rectTransform, time, F(0f, 0f, 0f, to), true);
    }

    /// <summary>Tweens the colour of the UI Graphic (Image, RawImage, Text) on the RectTransform.</summary>
    public static LTDescr color(RectTransform rectTrans, Color to, float time)
    {
        return GraphicTween(rectTrans.GetComponent<Graphic>(), rectTrans, time, F(to), false);
    }

    static LTDescr GraphicTween(Graphic graphic, RectTransform rectTrans, float time, float[] to, bool alphaOnly)
    {
        return AddTo(rectTrans.gameObject, time, to, () => graphic != null ? F(graphic.color) : F(1f, 1f, 1f, 1f), v =>
        {
            if (graphic == null) return;
            Color c = graphic.color;
            graphic.color = alphaOnly ? new Color(c.r, c.g, c.b, v[3]) : C(v);
        });
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        return AddTo(canvasGroup.gameObject, time, F(to), () => F(canvasGroup.alpha), v => canvasGroup.alpha = v[0]);
    }

    // ---- queries and cancelling ----

    /// <summary>True from creation (delay included) until the tween completes or is cancelled.</summary>
    public static bool isTweening(int uniqueId)
    {
        return tweens.Exists(d => d.id == uniqueId);
    }

    public static void cancel(int uniqueId, bool callOnComplete = false)
    {
        LTDescr d = tweens.Find(t => t.id == uniqueId);
        if (d != null) Finish(d, callOnComplete);
    }

    public static void cancel(GameObject gameObject, bool callOnComplete = false)
    {
        foreach (LTDescr d in tweens.FindAll(t => (object)t.owner == gameObject))
        {
            if (d.active) Finish(d, callOnComplete);
        }
    }
}
