// Stand-in for UnityEngine's Canvas, CanvasGroup, CanvasRenderer and UnityEngine.UI's CanvasScaler and GraphicRaycaster (no drawing).
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        float scale = 1f;
        RenderMode m_RenderMode;
        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        Camera m_WorldCamera;
        public Camera worldCamera { get { return m_WorldCamera; } set { m_WorldCamera = value; } }
        float m_PlaneDistance = 100f;
        public float planeDistance { get { return m_PlaneDistance; } set { m_PlaneDistance = value; } }
        string m_SortingLayerName = "Default";
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
        int m_SortingLayerID;
        /// <summary>
        /// The sorting layer name and ID are stored separately and never kept in step, whereas in
        /// Unity both name the same layer and setting one changes the other.
        /// </summary>
        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }
        bool m_OverrideSorting;
        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }

        int order;
        [System.NonSerialized] int layoutSignature;
        public int sortingOrder { get { return order; } set { order = value; } }

        public bool isRootCanvas { get { return rootCanvas == this; } }

        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) root = c;
                }
                return root;
            }
        }

        public float scaleFactor
        {
            get { return isRootCanvas ? scale : rootCanvas.scaleFactor; }
            set { scale = value; }
        }

        // The sorting order that decides which canvas is on top: the nearest canvas that overrides it, else the root's.
        internal int EffectiveOrder
        {
            get
            {
                if (overrideSorting) return order;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) return c.EffectiveOrder;
                }
                return order;
            }
        }

        public Rect pixelRect
        {
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }

        void Awake()
        {
            UIUtil.Rect(this);
        }

        void OnEnable() { Sync(); }

        // End of frame, as Unity does before drawing: layout pass, then geometry of changed graphics.
        void LateUpdate()
        {
            if (!isRootCanvas) return;
            Sync();
            LayoutRebuilder.RebuildIfChanged(UIUtil.Rect(this), ref layoutSignature);
            foreach (var rt in GetComponentsInChildren<RectTransform>()) rt.Settle();
            foreach (var g in GetComponentsInChildren<Graphic>()) g.Geometry.RecalculateBounds();
        }

        // A screen-space root canvas covers the screen: its rect is the screen size over the scale factor.
        internal void Sync()
        {
            if (!isRootCanvas || renderMode == RenderMode.WorldSpace) return;
            var rt = UIUtil.Rect(this);
            var scaler = GetComponent<CanvasScaler>();
            if (scaler != null && scaler.enabled) scaler.Apply();
            float s = scale;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / s, Screen.height / s);
            var cam = worldCamera;
            if (renderMode == RenderMode.ScreenSpaceCamera && cam != null)
            {
                rt.rotation = cam.transform.rotation;
                rt.position = cam.transform.position + cam.transform.forward * planeDistance;
                float unit = cam.orthographic ? 2f * cam.orthographicSize / Screen.height
                    : 2f * planeDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / Screen.height;
                rt.localScale = Vector3.one * (unit * s);
            }
            else
            {
                rt.rotation = Quaternion.identity;
                rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
                rt.localScale = Vector3.one * s;
            }
        }

        // Runs the layout pass on every active canvas now.
        public static void ForceUpdateCanvases()
        {
            foreach (var c in Object.FindObjectsOfType<Canvas>())
                if (c.isRootCanvas)
                {
                    c.Sync();
                    LayoutRebuilder.ForceRebuildLayoutImmediate(UIUtil.Rect(c));
                }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;
        public float alpha { get { return m_Alpha; } set { m_Alpha = value; } }
        bool m_Interactable = true;
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        bool m_BlocksRaycasts = true;
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
        bool m_IgnoreParentGroups;
        public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }
    }

    // Holds the colour/alpha that fades and colour tints apply on top of a Graphic's colour.
    public sealed class CanvasRenderer : Component
    {
        [System.NonSerialized] Color color = Color.white, from, to;
        [System.NonSerialized] float fadeTime, fadeDuration;
        [System.NonSerialized] bool fadeUnscaled, fading;

        public bool cull { get; set; }

        public Color GetColor() { return color; }
        public void SetColor(Color color) { this.color = color; fading = false; }

        internal void Fade(Color target, float duration, bool ignoreTimeScale)
        {
            if (duration <= 0f) { SetColor(target); return; }
            from = color;
            to = target;
            fadeTime = 0f;
            fadeDuration = duration;
            fadeUnscaled = ignoreTimeScale;
            fading = true;
        }

        void Update()
        {
            if (!fading) return;
            fadeTime += fadeUnscaled ? Time.unscaledDeltaTime : Time.deltaTime;
            float k = Mathf.Clamp01(fadeTime / fadeDuration);
            color = Color.Lerp(from, to, k);
            if (k >= 1f) fading = false;
        }
    }
}

namespace UnityEngine.UI
{
    internal static class UIUtil
    {
        // The object's RectTransform, replacing a plain Transform first as Unity's UI components require.
        internal static RectTransform Rect(Component c)
        {
            var rt = c.transform as RectTransform;
            return rt != null ? rt : c.gameObject.AddComponent<RectTransform>();
        }

        // Whether every CanvasGroup above t allows the flag, up to one that ignores its parents.
        internal static bool GroupsAllow(Transform t, bool raycasts)
        {
            for (; t != null; t = t.parent)
            {
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!(raycasts ? g.blocksRaycasts : g.interactable)) return false;
                    if (g.ignoreParentGroups) return true;
                }
            }
            return true;
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        ScaleMode m_UiScaleMode;
        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        float m_ScaleFactor = 1f;
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }
        Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        ScreenMatchMode m_ScreenMatchMode;
        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
        float m_MatchWidthOrHeight;
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        internal void Apply()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null) return;
            float s = scaleFactor;
            // Only ScaleWithScreenSize computes a factor; ConstantPhysicalSize falls back to the
            // plain scaleFactor here, while Unity derives that mode's factor from the screen's
            // DPI.
            if (uiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                float w = Screen.width / referenceResolution.x, h = Screen.height / referenceResolution.y;
                s = screenMatchMode == ScreenMatchMode.Expand ? Mathf.Min(w, h)
                    : screenMatchMode == ScreenMatchMode.Shrink ? Mathf.Max(w, h)
                    : Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(w, 2f), Mathf.Log(h, 2f), matchWidthOrHeight));
            }
            canvas.scaleFactor = s;
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        // Graphics of this canvas under the point: raycast targets, active, inside their rect and every mask above, allowed by CanvasGroups.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null) return;
            int depth = 0;
            var order = new Dictionary<Transform, int>();
            Number(canvas.rootCanvas.transform, order, ref depth);
            foreach (var g in GetComponentsInChildren<Graphic>())
            {
                if (!g.raycastTarget || !g.IsActive() || g.canvasRenderer.cull || g.canvas != canvas) continue;
                if (!Hit(g.rectTransform, eventData.position)) continue;
                bool ok = UIUtil.GroupsAllow(g.transform, true);
                for (var t = g.transform; ok && t != null; t = t.parent)
                {
                    var m = t.GetComponent<Mask>();
                    var r = t.GetComponent<RectMask2D>();
                    if ((m != null && m.IsActive()) || (r != null && r.IsActive())) ok = Hit(UIUtil.Rect(t), eventData.position);
                }
                if (!ok) continue;
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    depth = order[g.transform],
                    sortingOrder = canvas.EffectiveOrder,
                    sortingLayer = canvas.sortingLayerID,
                    screenPosition = eventData.position,
                    worldPosition = RectTransformUtility.ScreenToWorld(g.transform, eventData.position, eventCamera),
                });
            }
        }

        public override Camera eventCamera
        {
            get
            {
                var c = GetComponent<Canvas>();
                return c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera;
            }
        }

        static void Number(Transform t, Dictionary<Transform, int> order, ref int depth)
        {
            order[t] = depth++;
            for (int i = 0; i < t.childCount; i++) Number(t.GetChild(i), order, ref depth);
        }

        /// <summary>
        /// The rect is tested with no camera, even on a camera or world-space canvas, whereas
        /// Unity's graphic raycaster tests the point with its event camera.
        /// </summary>
        static bool Hit(RectTransform rt, Vector2 screen)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(rt, screen, null);
        }
    }
}
