/*
 * Image that discards the base mesh and draws a single quad with full 0 to 1 UVs. Its corners are
 * offset by skewX and skewY to shear the rect.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia {
    public class SkewedImage : Image {
        [SerializeField] private float skewX;
        [SerializeField] private float skewY;

        protected override void OnPopulateMesh(VertexHelper vh) {
            base.OnPopulateMesh(vh);

            var rect = GetPixelAdjustedRect();
            Vector4 v = new Vector4(rect.x, rect.y, rect.x + rect.width, rect.y + rect.height);

            var color32 = (Color32) color;
            vh.Clear();
            // skewX shifts the bottom edge left and the top edge right. skewY moves the left edge
            // down and the right edge up. For example, skewX 10 moves the bottom-left corner to x
            // minus 10.
            vh.AddVert(new Vector3(v.x - skewX, v.y - skewY), color32, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(v.x + skewX, v.w - skewY), color32, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(v.z + skewX, v.w + skewY), color32, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(v.z - skewX, v.y + skewY), color32, new Vector2(1f, 0f));

            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }
}
