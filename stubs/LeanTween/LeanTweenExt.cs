// Stand-in for LeanTween's extension methods (the ones the game calls).
using UnityEngine;

public static class LeanTweenExt
{
    public static LTDescr LeanAlpha(this CanvasGroup canvas, float to, float time)
    {
        return LeanTween.alphaCanvas(canvas, to, time);
    }

    public static LTDescr LeanMoveLocalY(this Transform transform, float to, float time)
    {
        return LeanTween.moveLocalY(transform.gameObject, to, time);
    }

    /// <summary>Sets localPosition.x at once.</summary>
    public static Transform LeanSetLocalPosX(this Transform transform, float val)
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(val, p.y, p.z);
        return transform;
    }
}
