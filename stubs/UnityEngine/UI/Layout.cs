// Stand-in for UnityEngine.UI's auto layout (layout groups, LayoutElement, fitters, LayoutRebuilder): sizes and places child RectTransforms.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [System.Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    internal static class LayoutUtil
    {
        static bool Live(Component c)
        {
            return !(c is Behaviour b) || b.isActiveAndEnabled;
        }

        // Of the live layout elements on the object, the highest-priority one that sets the value (>= 0).
        static float Get(RectTransform rt, System.Func<ILayoutElement, float> f, float fallback)
        {
            float value = fallback;
            int best = int.MinValue;
            foreach (var c in rt.GetComponents<Component>())
            {
                if (!(c is ILayoutElement e) || !Live(c)) continue;
                float v = f(e);
                if (v < 0f) continue;
                if (e.layoutPriority > best) { best = e.layoutPriority; value = v; }
                else if (e.layoutPriority == best && v > value) value = v;
            }
            return value;
        }

        internal static float Min(RectTransform rt, int axis)
        {
            return axis == 0 ? Get(rt, e => e.minWidth, 0f) : Get(rt, e => e.minHeight, 0f);
        }

        internal static float Preferred(RectTransform rt, int axis)
        {
            return Mathf.Max(Min(rt, axis), axis == 0 ? Get(rt, e => e.preferredWidth, 0f) : Get(rt, e => e.preferredHeight, 0f));
        }

        internal static float Flexible(RectTransform rt, int axis)
        {
            return axis == 0 ? Get(rt, e => e.flexibleWidth, 0f) : Get(rt, e => e.flexibleHeight, 0f);
        }

        internal static bool Ignored(RectTransform rt)
        {
            foreach (var c in rt.GetComponents<Component>())
                if (c is ILayoutIgnorer i && Live(c) && i.ignoreLayout) return true;
            return false;
        }

        internal static float Size(Vector2 v, int axis) { return axis == 0 ? v.x : v.y; }

        internal static Vector2 With(Vector2 v, int axis, float value)
        {
            if (axis == 0) v.x = value; else v.y = value;
            return v;
        }
    }

    public static class LayoutRebuilder
    {
        // Input sizes bottom-up, then controllers top-down (self-controllers first), horizontal then vertical.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null || !layoutRoot.gameObject.activeInHierarchy) return;
            Inputs(layoutRoot, true);
            Controls(layoutRoot, true);
            Inputs(layoutRoot, false);
            Controls(layoutRoot, false);
        }

        // The end-of-frame pass: lays out again only when some layout input changed, as Unity rebuilds only dirty layouts.
        internal static void RebuildIfChanged(RectTransform root, ref int signature)
        {
            if (!root.gameObject.activeInHierarchy) return;
            Inputs(root, true);
            Inputs(root, false);
            // Inputs are recalculated first so that group totals are current before hashing. The
            // signature is taken again after the rebuild, so the rect sizes the rebuild itself
            // changed do not trigger another one on the next pass.
            if (Sign(root) == signature) return;
            ForceRebuildLayoutImmediate(root);
            signature = Sign(root);
        }

        static int Sign(Transform root)
        {
            var h = new System.HashCode();
            Sign(root, ref h);
            return h.ToHashCode();
        }

        static void Sign(Transform t, ref System.HashCode h)
        {
            foreach (var c in Live(t))
            {
                if (c is ILayoutElement e)
                {
                    h.Add(c.GetInstanceID());
                    h.Add(e.minWidth); h.Add(e.preferredWidth); h.Add(e.flexibleWidth);
                    h.Add(e.minHeight); h.Add(e.preferredHeight); h.Add(e.flexibleHeight);
                }
                if (c is ILayoutController)
                {
                    var r = UIUtil.Rect(c).rect;
                    h.Add(c.GetInstanceID()); h.Add(r.width); h.Add(r.height);
                }
            }
            for (int i = 0; i < t.childCount; i++)
                if (t.GetChild(i).gameObject.activeSelf) Sign(t.GetChild(i), ref h);
        }

        static IEnumerable<Component> Live(Transform t)
        {
            foreach (var c in t.GetComponents<Component>())
                if (!(c is Behaviour b) || b.isActiveAndEnabled) yield return c;
        }

        static void Inputs(Transform t, bool horizontal)
        {
            for (int i = 0; i < t.childCount; i++)
                if (t.GetChild(i).gameObject.activeSelf) Inputs(t.GetChild(i), horizontal);
            foreach (var c in Live(t))
                if (c is ILayoutElement e)
                {
                    if (horizontal) e.CalculateLayoutInputHorizontal(); else e.CalculateLayoutInputVertical();
                }
        }

        static void Controls(Transform t, bool horizontal)
        {
            var list = new List<Component>(Live(t));
            foreach (var c in list)
                if (c is ILayoutSelfController s) { if (horizontal) s.SetLayoutHorizontal(); else s.SetLayoutVertical(); }
            foreach (var c in list)
                if (c is ILayoutController s && !(c is ILayoutSelfController)) { if (horizontal) s.SetLayoutHorizontal(); else s.SetLayoutVertical(); }
            for (int i = 0; i < t.childCount; i++)
                if (t.GetChild(i).gameObject.activeSelf) Controls(t.GetChild(i), horizontal);
        }
    }

    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        protected RectOffset m_Padding = new RectOffset();
        protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        [System.NonSerialized] protected List<RectTransform> m_RectChildren = new List<RectTransform>();
        [System.NonSerialized] Vector2 totalMin, totalPreferred, totalFlexible;

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }
        protected RectTransform rectTransform { get { return UIUtil.Rect(this); } }
        protected List<RectTransform> rectChildren { get { return m_RectChildren; } }

        // Collects the active, non-ignored RectTransform children.
        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            var t = rectTransform;
            for (int i = 0; i < t.childCount; i++)
            {
                var c = t.GetChild(i) as RectTransform;
                if (c != null && c.gameObject.activeInHierarchy && !LayoutUtil.Ignored(c)) m_RectChildren.Add(c);
            }
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        public virtual float minWidth { get { return GetTotalMinSize(0); } }
        public virtual float preferredWidth { get { return GetTotalPreferredSize(0); } }
        public virtual float flexibleWidth { get { return GetTotalFlexibleSize(0); } }
        public virtual float minHeight { get { return GetTotalMinSize(1); } }
        public virtual float preferredHeight { get { return GetTotalPreferredSize(1); } }
        public virtual float flexibleHeight { get { return GetTotalFlexibleSize(1); } }
        public virtual int layoutPriority { get { return 0; } }

        protected float GetTotalMinSize(int axis) { return LayoutUtil.Size(totalMin, axis); }
        protected float GetTotalPreferredSize(int axis) { return LayoutUtil.Size(totalPreferred, axis); }
        protected float GetTotalFlexibleSize(int axis) { return LayoutUtil.Size(totalFlexible, axis); }

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            this.totalMin = LayoutUtil.With(this.totalMin, axis, totalMin);
            this.totalPreferred = LayoutUtil.With(this.totalPreferred, axis, totalPreferred);
            this.totalFlexible = LayoutUtil.With(this.totalFlexible, axis, totalFlexible);
        }

        protected float GetAlignmentOnAxis(int axis)
        {
            return axis == 0 ? ((int)childAlignment % 3) * 0.5f : ((int)childAlignment / 3) * 0.5f;
        }

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float surplus = LayoutUtil.Size(rectTransform.rect.size, axis) - required;
            return (axis == 0 ? padding.left : padding.top) + surplus * GetAlignmentOnAxis(axis);
        }

        // Anchors the child at the parent's top-left and places it pos from that edge along the axis.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            rect.anchorMin = Vector2.up;
            rect.anchorMax = Vector2.up;
            rect.sizeDelta = LayoutUtil.With(rect.sizeDelta, axis, size);
            SetChildAlongAxis(rect, axis, pos);
        }

        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
        {
            if (rect == null) return;
            rect.anchorMin = Vector2.up;
            rect.anchorMax = Vector2.up;
            float size = LayoutUtil.Size(rect.sizeDelta, axis), p = LayoutUtil.Size(rect.pivot, axis);
            rect.anchoredPosition = LayoutUtil.With(rect.anchoredPosition, axis, axis == 0 ? pos + size * p : -pos - size * (1f - p));
        }
    }

    /// <summary>
    /// Unity's version also has child scale and reverse arrangement settings. Here child scale is
    /// never applied, and children are always placed in transform order.
    /// </summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        float m_Spacing;
        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        bool m_ChildForceExpandWidth = true;
        public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; } }
        bool m_ChildForceExpandHeight = true;
        public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { m_ChildForceExpandHeight = value; } }
        bool m_ChildControlWidth = true;
        public bool childControlWidth { get { return m_ChildControlWidth; } set { m_ChildControlWidth = value; } }
        bool m_ChildControlHeight = true;
        public bool childControlHeight { get { return m_ChildControlHeight; } set { m_ChildControlHeight = value; } }

        void ChildSizes(RectTransform child, int axis, bool control, bool expand, out float min, out float preferred, out float flexible)
        {
            if (!control)
            {
                min = preferred = LayoutUtil.Size(child.sizeDelta, axis);
                flexible = 0f;
            }
            else
            {
                min = LayoutUtil.Min(child, axis);
                preferred = LayoutUtil.Preferred(child, axis);
                flexible = LayoutUtil.Flexible(child, axis);
            }
            if (expand) flexible = Mathf.Max(flexible, 1f);
        }

        // Totals along an axis: summed (with spacing) along the layout direction, the largest child across it.
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float pad = axis == 0 ? padding.horizontal : padding.vertical;
            bool control = axis == 0 ? childControlWidth : childControlHeight;
            bool expand = axis == 0 ? childForceExpandWidth : childForceExpandHeight;
            float tMin = pad, tPref = pad, tFlex = 0f;
            bool across = isVertical ^ (axis == 1);
            foreach (var child in rectChildren)
            {
                ChildSizes(child, axis, control, expand, out float min, out float pref, out float flex);
                if (across)
                {
                    tMin = Mathf.Max(min + pad, tMin);
                    tPref = Mathf.Max(pref + pad, tPref);
                    tFlex = Mathf.Max(flex, tFlex);
                }
                else
                {
                    tMin += min + spacing;
                    tPref += pref + spacing;
                    tFlex += flex;
                }
            }
            if (!across && rectChildren.Count > 0)
            {
                tMin -= spacing;
                tPref -= spacing;
            }
            SetLayoutInputForAxis(tMin, Mathf.Max(tMin, tPref), tFlex, axis);
        }

        // Sizes (when controlled) and places the children along an axis.
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float size = LayoutUtil.Size(rectTransform.rect.size, axis);
            bool control = axis == 0 ? childControlWidth : childControlHeight;
            bool expand = axis == 0 ? childForceExpandWidth : childForceExpandHeight;
            float align = GetAlignmentOnAxis(axis);
            float pad = axis == 0 ? padding.horizontal : padding.vertical;
            if (isVertical ^ (axis == 1))
            {
                float inner = size - pad;
                foreach (var child in rectChildren)
                {
                    ChildSizes(child, axis, control, expand, out float min, out float pref, out float flex);
                    float required = Mathf.Clamp(inner, min, flex > 0f ? size : pref);
                    float start = GetStartOffset(axis, required);
                    if (control) SetChildAlongAxis(child, axis, start, required);
                    else SetChildAlongAxis(child, axis, start + (required - LayoutUtil.Size(child.sizeDelta, axis)) * align);
                }
                return;
            }
            float pos = axis == 0 ? padding.left : padding.top;
            float flexMult = 0f, lerp = 0f;
            float tMin = GetTotalMinSize(axis), tPref = GetTotalPreferredSize(axis), tFlex = GetTotalFlexibleSize(axis);
            float surplus = size - tPref;
            if (surplus > 0f)
            {
                if (tFlex == 0f) pos = GetStartOffset(axis, tPref - pad);
                else flexMult = surplus / tFlex;
            }
            if (tMin != tPref) lerp = Mathf.Clamp01((size - tMin) / (tPref - tMin));
            foreach (var child in rectChildren)
            {
                ChildSizes(child, axis, control, expand, out float min, out float pref, out float flex);
                float childSize = Mathf.Lerp(min, pref, lerp) + flex * flexMult;
                if (control) SetChildAlongAxis(child, axis, pos, childSize);
                else SetChildAlongAxis(child, axis, pos + (childSize - LayoutUtil.Size(child.sizeDelta, axis)) * align);
                pos += childSize + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, false);
        }

        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, false); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, false); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, false); }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
        }

        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, true); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
    }

    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        bool m_IgnoreLayout;
        public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
        float m_MinWidth = -1f;
        public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
        float m_MinHeight = -1f;
        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        float m_PreferredWidth = -1f;
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        float m_PreferredHeight = -1f;
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
        float m_FlexibleWidth = -1f;
        public virtual float flexibleWidth { get { return m_FlexibleWidth; } set { m_FlexibleWidth = value; } }
        float m_FlexibleHeight = -1f;
        public virtual float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; } }
        int m_LayoutPriority = 1;
        public virtual int layoutPriority { get { return m_LayoutPriority; } set { m_LayoutPriority = value; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

        FitMode m_HorizontalFit;
        public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; } }
        FitMode m_VerticalFit;
        public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; } }

        void Fit(int axis, FitMode mode)
        {
            if (mode == FitMode.Unconstrained) return;
            var rt = UIUtil.Rect(this);
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, mode == FitMode.MinSize ? LayoutUtil.Min(rt, axis) : LayoutUtil.Preferred(rt, axis));
        }

        public virtual void SetLayoutHorizontal() { Fit(0, horizontalFit); }
        public virtual void SetLayoutVertical() { Fit(1, verticalFit); }
    }

    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2, FitInParent = 3, EnvelopeParent = 4 }

        AspectMode mode;
        float ratio = 1f;

        public AspectMode aspectMode { get { return mode; } set { mode = value; UpdateRect(); } }
        public float aspectRatio { get { return ratio; } set { ratio = value; UpdateRect(); } }

        protected override void OnEnable() { UpdateRect(); }

        void UpdateRect()
        {
            if (!IsActive() || mode == AspectMode.None || ratio <= 0f) return;
            var rt = UIUtil.Rect(this);
            if (mode == AspectMode.WidthControlsHeight) { rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / ratio); return; }
            if (mode == AspectMode.HeightControlsWidth) { rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * ratio); return; }
            var pr = rt.ParentRect;
            bool wide = pr.height > 0f && pr.width / pr.height > ratio;
            float w, h;
            if (wide == (mode == AspectMode.EnvelopeParent)) { w = pr.width; h = pr.width / ratio; }
            else { h = pr.height; w = pr.height * ratio; }
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = new Vector2(w - pr.width, h - pr.height);
        }

        /// <summary>
        /// The horizontal layout pass re-applies the ratio here. In Unity both of these methods are
        /// empty, and the fitter updates itself when enabled, when its rect changes and during its
        /// own update.
        /// </summary>
        public virtual void SetLayoutHorizontal() { UpdateRect(); }
        public virtual void SetLayoutVertical() { }
    }
}
