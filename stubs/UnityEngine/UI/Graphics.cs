// Stand-in for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Image, RawImage, Text, Mask, RectMask2D, VertexHelper): geometry only, no drawing.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;
        public Vector4 uv1;

        public static UIVertex simpleVert = new UIVertex { normal = new Vector3(0f, 0f, -1f), tangent = new Vector4(1f, 0f, 0f, -1f), color = new Color32(255, 255, 255, 255) };
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> verts = new List<UIVertex>();
        readonly List<int> indices = new List<int>();

        public void Clear() { verts.Clear(); indices.Clear(); }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            var v = UIVertex.simpleVert;
            v.position = position;
            v.color = color;
            v.uv0 = new Vector4(uv0.x, uv0.y, 0f, 0f);
            verts.Add(v);
        }

        public void AddVert(UIVertex v) { verts.Add(v); }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }

        /// <summary>
        /// Only positions, the x and y of uv0, and colours are copied into the mesh. Unity's
        /// VertexHelper also writes normals, tangents and the further uv channels.
        /// </summary>
        public void FillMesh(Mesh mesh)
        {
            var p = new Vector3[verts.Count];
            var uv = new Vector2[verts.Count];
            var c = new Color[verts.Count];
            for (int i = 0; i < verts.Count; i++)
            {
                p[i] = verts[i].position;
                uv[i] = new Vector2(verts[i].uv0.x, verts[i].uv0.y);
                c[i] = verts[i].color;
            }
            mesh.Clear();
            mesh.vertices = p;
            mesh.uv = uv;
            mesh.colors = c;
            mesh.triangles = indices.ToArray();
        }

        public void Dispose() { Clear(); }
    }

    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultMat;
        protected Material m_Material;
        Color col = Color.white;
        [NonSerialized] bool vertsDirty = true;
        [NonSerialized] Mesh geometry;

        public static Material defaultGraphicMaterial
        {
            get { return defaultMat != null ? defaultMat : (defaultMat = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" }); }
        }

        internal static void ResetDefaults() { defaultMat = null; }

        public virtual Color color
        {
            get { return col; }
            set { if (col != value) { col = value; SetVerticesDirty(); } }
        }

        bool m_RaycastTarget = true;
        public bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { m_Material = value; SetMaterialDirty(); }
        }

        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }

        public RectTransform rectTransform { get { return UIUtil.Rect(this); } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                var r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        // The nearest enabled Canvas above (or on) this object.
        public Canvas canvas
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        // The mesh last built by OnPopulateMesh (rebuilt when the vertices are dirty).
        internal Mesh Geometry
        {
            get
            {
                if (vertsDirty || geometry == null)
                {
                    vertsDirty = false;
                    if (geometry == null) geometry = new Mesh();
                    using (var vh = new VertexHelper())
                    {
                        OnPopulateMesh(vh);
                        vh.FillMesh(geometry);
                    }
                }
                return geometry;
            }
        }

        protected override void Awake()
        {
            UIUtil.Rect(this);
            if (GetComponent<CanvasRenderer>() == null) gameObject.AddComponent<CanvasRenderer>();
        }

        protected override void OnEnable() { SetAllDirty(); }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// Layout and material dirtying do nothing in this stub. Unity schedules a layout rebuild
        /// and a material update here. Only the vertex flag that Geometry reads has any effect.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { vertsDirty = true; }
        public virtual void SetMaterialDirty() { }

        // A quad over the rect in the graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>
        /// This gives the raw rect. Unity snaps it to pixels when the canvas is pixel perfect and
        /// not in world space.
        /// </summary>
        public Rect GetPixelAdjustedRect() { return rectTransform.rect; }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var cur = canvasRenderer.GetColor();
            if (!useRGB) { targetColor.r = cur.r; targetColor.g = cur.g; targetColor.b = cur.b; }
            if (!useAlpha) targetColor.a = cur.a;
            canvasRenderer.Fade(targetColor, duration, ignoreTimeScale);
        }
    }

    /// <summary>
    /// Empty here, so there is no stencil masking or RectMask2D clipping, both of which Unity's
    /// MaskableGraphic provides.
    /// </summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>
    /// This Image has no type or fill settings. It draws the plain quad it inherits, with full 0 to
    /// 1 UVs, rather than the sprite geometry Unity builds.
    /// </summary>
    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        Sprite spr;

        public Sprite sprite
        {
            get { return spr; }
            set { if (spr != value) { spr = value; SetAllDirty(); } }
        }

        public Sprite overrideSprite { get; set; }

        Sprite ActiveSprite { get { return overrideSprite != null ? overrideSprite : spr; } }

        // Sprite pixels in canvas units (reference 100 pixels per unit).
        Vector2 NativeSize
        {
            get
            {
                var s = ActiveSprite;
                if (s == null) return Vector2.zero;
                // The reference of 100 is fixed here, whereas Unity divides by the canvas's
                // referencePixelsPerUnit. For example, a 200 pixel wide sprite at 50 pixels per
                // unit gives k = 2, so 400.
                float k = 100f / s.pixelsPerUnit;
                return new Vector2(s.rect.width * k, s.rect.height * k);
            }
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth { get { return NativeSize.x; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return NativeSize.y; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
    }

    public class RawImage : MaskableGraphic
    {
        Texture tex;
        public Texture texture { get { return tex; } set { if (tex != value) { tex = value; SetAllDirty(); } } }
    }

    /// <summary>
    /// No glyphs are generated: the text draws the coloured quad it inherits, and its sizes come
    /// from the estimates below rather than from a font.
    /// </summary>
    public class Text : MaskableGraphic, ILayoutElement
    {
        string txt = "";

        public virtual string text
        {
            get { return txt; }
            set { value = value ?? ""; if (txt != value) { txt = value; SetVerticesDirty(); } }
        }

        public int fontSize { get; set; } = 14;
        float m_LineSpacing = 1f;
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
        bool m_SupportRichText = true;
        public bool supportRichText { get { return m_SupportRichText; } set { m_SupportRichText = value; } }
        HorizontalWrapMode m_HorizontalOverflow;
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; } }

        // Width estimate: half an em per character (rich-text tags not counted).
        float Width(string line)
        {
            if (supportRichText) line = System.Text.RegularExpressions.Regex.Replace(line, "<[^>]*>", "");
            return line.Length * fontSize * 0.5f;
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }

        public virtual float preferredWidth
        {
            get
            {
                float w = 0f;
                foreach (var line in txt.Split('\n')) w = Mathf.Max(w, Width(line));
                return w;
            }
        }

        // Lines (wrapped at the rect's width when wrapping) times the line height.
        public virtual float preferredHeight
        {
            get
            {
                if (txt.Length == 0) return 0f;
                float width = rectTransform.rect.width;
                int lines = 0;
                foreach (var line in txt.Split('\n'))
                    lines += horizontalOverflow == HorizontalWrapMode.Wrap && width > 0f ? Mathf.Max(1, Mathf.CeilToInt(Width(line) / width)) : 1;
                return lines * fontSize * 1.15f * lineSpacing;
            }
        }
    }

    public class Mask : UIBehaviour
    {
        public Graphic graphic { get { return GetComponent<Graphic>(); } }

        public override bool IsActive()
        {
            return base.IsActive() && graphic != null;
        }
    }

    /// <summary>
    /// Empty, so it clips nothing, unlike Unity's RectMask2D.
    /// </summary>
    public class RectMask2D : UIBehaviour
    {
    }
}
