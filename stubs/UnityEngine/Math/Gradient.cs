// Stand-in for UnityEngine's Gradient, GradientColorKey, GradientAlphaKey, GradientMode, AnimationCurve, Keyframe, WrapMode.
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_Color = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_Alpha = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_Color.Clone();
            set { m_Color = (GradientColorKey[])value.Clone(); Array.Sort(m_Color, (a, b) => a.time.CompareTo(b.time)); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_Alpha.Clone();
            set { m_Alpha = (GradientAlphaKey[])value.Clone(); Array.Sort(m_Alpha, (a, b) => a.time.CompareTo(b.time)); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            int n = m_Color.Length;
            Color c = Color.white;
            if (n > 0)
            {
                int i = 0;
                while (i < n && m_Color[i].time < time) i++;
                if (i == 0) c = m_Color[0].color;
                else if (i == n) c = m_Color[n - 1].color;
                else if (mode == GradientMode.Fixed) c = m_Color[i].color;
                else
                {
                    var a = m_Color[i - 1];
                    var b = m_Color[i];
                    c = Color.LerpUnclamped(a.color, b.color, b.time > a.time ? (time - a.time) / (b.time - a.time) : 0f);
                }
            }
            float alpha = 1f;
            int m = m_Alpha.Length;
            if (m > 0)
            {
                int i = 0;
                while (i < m && m_Alpha[i].time < time) i++;
                if (i == 0) alpha = m_Alpha[0].alpha;
                else if (i == m) alpha = m_Alpha[m - 1].alpha;
                else if (mode == GradientMode.Fixed) alpha = m_Alpha[i].alpha;
                else
                {
                    var a = m_Alpha[i - 1];
                    var b = m_Alpha[i];
                    alpha = Mathf.LerpUnclamped(a.alpha, b.alpha, b.time > a.time ? (time - a.time) / (b.time - a.time) : 0f);
                }
            }
            c.a = alpha;
            return c;
        }
    }

    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1
    }

    /// <summary>
    /// Unity's Keyframe also has constructors taking time and value (and tangents); this one is
    /// filled field by field.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
    }

    /// <summary>
    /// Only holds keys sorted by time; unlike Unity's AnimationCurve it cannot be evaluated.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public AnimationCurve() : this(new Keyframe[0]) { }

        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set { m_Keys = (Keyframe[])value.Clone(); Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time)); }
        }
    }
}
