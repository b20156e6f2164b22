// Stand-in for UnityEngine's rendering objects (textures, sprites, materials, renderers, meshes): no drawing, blank placeholders of a size.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2 }
    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }
    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public class Texture : Object
    {
        protected int w, h;
        public virtual int width { get { return w; } set { w = value; } }
        public virtual int height { get { return h; } set { h = value; } }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width;
            h = height;
            format = textureFormat;
        }

        Color[] Pixels
        {
            get { return pixels ?? (pixels = new Color[w * h]); }
        }

        /// <summary>
        /// This stub drops out-of-range coordinates, whereas Unity clamps or repeats them according
        /// to the texture's wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < w && y < h) Pixels[y * w + x] = color;
        }

        // Copies the active render target (a flat fill colour here) into this texture.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            // With no active RenderTexture this stub reads plain black, where Unity reads from the
            // screen.
            var fill = RenderTexture.active != null ? RenderTexture.active.fill : Color.black;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, fill);
        }

        // A real PNG (8-bit RGBA, or RGB for RGB24) of the pixel data.
        public byte[] EncodeToPNG()
        {
            bool rgb = format == TextureFormat.RGB24;
            int bpp = rgb ? 3 : 4;
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++)
                {
                    Color32 c = Pixels[y * w + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b);
                    if (!rgb) raw.WriteByte(c.a);
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            Be(ihdr, 0, w); Be(ihdr, 4, h);
            ihdr[8] = 8; ihdr[9] = (byte)(rgb ? 2 : 6);
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Reads a PNG's size; pixels too when it is 8-bit RGB/RGBA without row filters (as EncodeToPNG writes).
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 33 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            int nw = ReadBe(data, 16), nh = ReadBe(data, 20);
            byte depth = data[24], type = data[25];
            var idat = new MemoryStream();
            for (int p = 8; p + 8 <= data.Length;)
            {
                int len = ReadBe(data, p);
                string name = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                if (name == "IDAT") idat.Write(data, p + 8, len);
                p += 12 + len;
            }
            w = nw;
            h = nh;
            pixels = null;
            int bpp = type == 6 ? 4 : type == 2 ? 3 : 0;
            if (depth != 8 || bpp == 0) return true;
            try
            {
                idat.Position = 0;
                var raw = new MemoryStream();
                using (var zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(raw);
                var b = raw.ToArray();
                int stride = w * bpp + 1;
                if (b.Length < stride * h) return true;
                for (int row = 0; row < h; row++)
                {
                    if (b[row * stride] != 0) { pixels = null; return true; }
                    for (int x = 0; x < w; x++)
                    {
                        int o = row * stride + 1 + x * bpp;
                        Pixels[(h - 1 - row) * w + x] = new Color32(b[o], b[o + 1], b[o + 2], bpp == 4 ? b[o + 3] : (byte)255);
                    }
                }
            }
            catch (InvalidDataException) { pixels = null; }
            return true;
        }

        static void Be(byte[] b, int o, int v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }

        static int ReadBe(byte[] b, int o)
        {
            return (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3];
        }

        static uint[] crcTable;

        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            Be(len, 0, data.Length);
            s.Write(len);
            var body = new byte[4 + data.Length];
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
            Array.Copy(data, 0, body, 4, data.Length);
            s.Write(body);
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    crcTable[n] = c;
                }
            }
            uint crc = 0xFFFFFFFFu;
            foreach (var x in body) crc = crcTable[(crc ^ x) & 0xFF] ^ (crc >> 8);
            var cb = new byte[4];
            Be(cb, 0, (int)(crc ^ 0xFFFFFFFFu));
            s.Write(cb);
        }
    }

    public class RenderTexture : Texture
    {
        internal Color fill = Color.clear;
        public static RenderTexture active { get; set; }
        public int depth { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            w = width;
            h = height;
            this.depth = depth;
        }

        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth)
        {
        }
    }

    public static class GL
    {
        /// <summary>
        /// This stub only records the colour on the active RenderTexture for a later ReadPixels,
        /// and the depth arguments are ignored. With no active target nothing happens, whereas
        /// Unity clears the current target, which is the screen when none is set.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
            if (clearColor && RenderTexture.active != null) RenderTexture.active.fill = backgroundColor;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        // In pixels from the rect's bottom-left, as Unity reports it.
        public Vector2 pivot { get; private set; }

        public Sprite() : this(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f), 100f) { }

        Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            this.texture = texture;
            this.rect = rect;
            this.pixelsPerUnit = pixelsPerUnit;
            this.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
        }

        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var center = new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite(texture, rect, pivot, pixelsPerUnit) { name = texture != null ? texture.name : "" };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }
    }

    public class Font : Object
    {
        public Font() { }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        /// <summary>
        /// IDs here are handed out from 1 in first-use order, so they need not match the values
        /// Unity gives.
        /// </summary>
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        // Every shader the game names is taken to be in the build.
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out var s) || s == null) found[name] = s = new Shader { name = name };
            return s;
        }

        internal static void ResetFound() { found.Clear(); }
    }

    // Named shader properties (float, int, colour, vector, texture) by Shader.PropertyToID.
    public class MaterialPropertyBlock
    {
        internal Dictionary<int, object> values = new Dictionary<int, object>();

        public bool isEmpty { get { return values.Count == 0; } }
        public void Clear() { values.Clear(); }

        internal T Get<T>(int id)
        {
            return values.TryGetValue(id, out var v) && v is T t ? t : default(T);
        }

        public void SetFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { values[nameID] = value; }
        public float GetFloat(string name) { return Get<float>(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return Get<float>(nameID); }
        public void SetColor(string name, Color value) { values[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { values[nameID] = value; }
        public Color GetColor(string name) { return Get<Color>(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return Get<Color>(nameID); }
        public void SetVector(string name, Vector4 value) { values[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { values[nameID] = value; }
        public Vector4 GetVector(string name) { return Get<Vector4>(Shader.PropertyToID(name)); }
        public void SetTexture(string name, Texture value) { values[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { values[nameID] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID); }
    }

    public class Material : Object
    {
        readonly MaterialPropertyBlock props = new MaterialPropertyBlock();
        readonly HashSet<string> keywords = new HashSet<string>();
        static readonly int colorId = Shader.PropertyToID("_Color");
        static readonly int mainTexId = Shader.PropertyToID("_MainTex");

        public Shader shader { get; set; }

        /// <summary>
        /// Only _Color gets a default (white) here, while Unity takes starting values from the
        /// shader's own properties.
        /// </summary>
        public Material(Shader shader)
        {
            this.shader = shader;
            props.values[colorId] = Color.white;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source.props.values) props.values[kv.Key] = kv.Value;
            keywords.UnionWith(source.keywords);
        }

        public Color color { get { return GetColor(colorId); } set { SetColor(colorId, value); } }
        public Texture mainTexture { get { return GetTexture(mainTexId); } set { SetTexture(mainTexId, value); } }

        public void SetFloat(string name, float value) { props.SetFloat(name, value); }
        public void SetFloat(int nameID, float value) { props.SetFloat(nameID, value); }
        public float GetFloat(string name) { return props.GetFloat(name); }
        public float GetFloat(int nameID) { return props.GetFloat(nameID); }
        public void SetColor(string name, Color value) { props.SetColor(name, value); }
        public void SetColor(int nameID, Color value) { props.SetColor(nameID, value); }
        public Color GetColor(string name) { return props.GetColor(name); }
        public Color GetColor(int nameID) { return props.GetColor(nameID); }
        public void SetTexture(string name, Texture value) { props.SetTexture(name, value); }
        public void SetTexture(int nameID, Texture value) { props.SetTexture(nameID, value); }
        public Texture GetTexture(string name) { return props.GetTexture(name); }
        public Texture GetTexture(int nameID) { return props.GetTexture(nameID); }
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[1];
        [NonSerialized] bool instanced;
        [NonSerialized] MaterialPropertyBlock block;
        string layerName = "Default";
        int layerId;
        static readonly Dictionary<int, string> layerNames = new Dictionary<int, string> { { 0, "Default" } };

        bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        int m_SortingOrder;
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        ShadowCastingMode m_ShadowCastingMode = ShadowCastingMode.On;
        public ShadowCastingMode shadowCastingMode { get { return m_ShadowCastingMode; } set { m_ShadowCastingMode = value; } }
        bool m_ReceiveShadows = true;
        public bool receiveShadows { get { return m_ReceiveShadows; } set { m_ReceiveShadows = value; } }
        LightProbeUsage m_LightProbeUsage = LightProbeUsage.BlendProbes;
        public LightProbeUsage lightProbeUsage { get { return m_LightProbeUsage; } set { m_LightProbeUsage = value; } }
        ReflectionProbeUsage m_ReflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get { return m_ReflectionProbeUsage; } set { m_ReflectionProbeUsage = value; } }

        public string sortingLayerName
        {
            get { return layerName; }
            set
            {
                layerName = value ?? "Default";
                // The ID here is a hash of the name, not the ID Unity gives the sorting layers
                // defined in the project, so IDs read back differ from a real build.
                layerId = layerName == "Default" ? 0 : layerName.GetHashCode() & 0x7fffffff;
                layerNames[layerId] = layerName;
            }
        }

        public int sortingLayerID
        {
            get { return layerId; }
            set { layerId = value; layerName = layerNames.TryGetValue(value, out var n) ? n : ""; }
        }

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; instanced = false; }
        }

        // First access gives this renderer its own copy of the shared materials, as Unity does in play mode.
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; instanced = true; }
        }

        void Instance()
        {
            if (instanced) return;
            instanced = true;
            for (int i = 0; i < shared.Length; i++)
                if (shared[i] != null) shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null || properties.isEmpty) { block = null; return; }
            block = new MaterialPropertyBlock();
            foreach (var kv in properties.values) block.values[kv.Key] = kv.Value;
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (block != null) foreach (var kv in block.values) dest.values[kv.Key] = kv.Value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        Sprite m_Sprite;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        Color m_Color = Color.white;
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteMask : Renderer
    {
        Sprite m_Sprite;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        int m_FrontSortingOrder;
        public int frontSortingOrder { get { return m_FrontSortingOrder; } set { m_FrontSortingOrder = value; } }
        int m_BackSortingOrder;
        public int backSortingOrder { get { return m_BackSortingOrder; } set { m_BackSortingOrder = value; } }
        int m_FrontSortingLayerID;
        public int frontSortingLayerID { get { return m_FrontSortingLayerID; } set { m_FrontSortingLayerID = value; } }
        int m_BackSortingLayerID;
        public int backSortingLayerID { get { return m_BackSortingLayerID; } set { m_BackSortingLayerID = value; } }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_SharedMesh;
        public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; } }
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        /// <summary>
        /// uv, triangles and colors return and keep the very arrays given, whereas Unity's Mesh
        /// copies these arrays on get and set, as vertices does here.
        /// </summary>
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }

        public Vector3[] vertices
        {
            get { return (Vector3[])verts.Clone(); }
            set { verts = (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }

        public void Clear()
        {
            verts = new Vector3[0];
            uv = new Vector2[0];
            triangles = new int[0];
            colors = new Color[0];
            bounds = new Bounds();
        }
    }

}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1 }
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1 }

    public sealed class SortingGroup : Behaviour
    {
        int m_SortingOrder;
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
    }
}
