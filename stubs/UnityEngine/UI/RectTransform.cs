// Stand-in for UnityEngine's RectTransform and RectTransformUtility (rects computed from the parent rect and anchors).

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), size = new Vector2(100f, 100f), piv = new Vector2(0.5f, 0.5f);

        static float Get(Vector2 v, int axis) { return axis == 0 ? v.x : v.y; }

        static Vector2 Set(Vector2 v, int axis, float value)
        {
            if (axis == 0) v.x = value; else v.y = value;
            return v;
        }

        internal Rect ParentRect
        {
            get
            {
                var p = parent as RectTransform;
                return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
            }
        }

        // Where the pivot sits when anchoredPosition is zero, in the parent's local space.
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                return new Vector2(pr.xMin + pr.width * (aMin.x + (aMax.x - aMin.x) * piv.x),
                    pr.yMin + pr.height * (aMin.y + (aMax.y - aMin.y) * piv.y));
            }
        }

        // The anchor reference last used, to keep anchoredPosition when the parent's rect changes (or on a
        // local-keeping reparent), as Unity drives localPosition from the anchors.
        Vector2 refCache;
        bool refHas;
        Transform refParent;
        Vector3 refLocal;

        Vector2 Ref()
        {
            var r = AnchorReference;
            var lp = localPosition;
            var p = parent;
            if (refHas && r != refCache && (p == refParent || lp == refLocal))
            {
                lp = new Vector3(lp.x + r.x - refCache.x, lp.y + r.y - refCache.y, lp.z);
                localPosition = lp;
            }
            refCache = r;
            refParent = p;
            refLocal = lp;
            refHas = true;
            return r;
        }

        // Brings this rect and its ancestors up to date with their parents' rects, top-down.
        internal void Settle()
        {
            var p = parent as RectTransform;
            if (p != null) p.Settle();
            Ref();
        }

        public Vector2 anchoredPosition
        {
            get
            {
                var r = Ref();
                var lp = localPosition;
                return new Vector2(lp.x - r.x, lp.y - r.y);
            }
            set
            {
                var r = Ref();
                localPosition = refLocal = new Vector3(r.x + value.x, r.y + value.y, localPosition.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y); localPosition = refLocal = new Vector3(localPosition.x, localPosition.y, value.z); }
        }

        public Vector2 anchorMin
        {
            get { return aMin; }
            set { var a = anchoredPosition; aMin = value; anchoredPosition = a; }
        }

        public Vector2 anchorMax
        {
            get { return aMax; }
            set { var a = anchoredPosition; aMax = value; anchoredPosition = a; }
        }

        public Vector2 pivot
        {
            get { return piv; }
            set { var a = anchoredPosition; piv = value; anchoredPosition = a; }
        }

        public Vector2 sizeDelta
        {
            get { return size; }
            set { size = value; }
        }

        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                float w = pr.width * (aMax.x - aMin.x) + size.x, h = pr.height * (aMax.y - aMin.y) + size.y;
                return new Rect(-piv.x * w, -piv.y * h, w, h);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var pr = ParentRect;
            this.size = Set(this.size, i, size - Get(new Vector2(pr.width, pr.height), i) * (Get(aMax, i) - Get(aMin, i)));
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Settle();
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

    }

    public static class RectTransformUtility
    {
        // The world point under a screen point: on the canvas plane for screen-space canvases, else through the camera.
        internal static Vector3 ScreenToWorld(Transform t, Vector2 screenPoint, Camera cam)
        {
            var canvas = t != null ? t.GetComponentInParent<Canvas>() : null;
            if (canvas != null)
            {
                var root = canvas.rootCanvas;
                root.Sync();
                if (root.renderMode != RenderMode.WorldSpace)
                {
                    float s = root.scaleFactor;
                    return root.transform.TransformPoint(new Vector3((screenPoint.x - Screen.width / 2f) / s, (screenPoint.y - Screen.height / 2f) / s, 0f));
                }
                if (cam == null) cam = root.worldCamera != null ? root.worldCamera : Camera.main;
            }
            if (cam == null) return new Vector3(screenPoint.x, screenPoint.y, 0f);
            float z = t != null ? Vector3.Dot(t.position - cam.transform.position, cam.transform.forward) : 0f;
            return cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, z));
        }

        /// <summary>
        /// This stub always returns true, unlike Unity, which returns false when the screen ray
        /// does not reach the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            rect.Settle();
            var local = rect.InverseTransformPoint(ScreenToWorld(rect, screenPoint, cam));
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null)
        {
            Vector2 local;
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local);
            return rect.rect.Contains(local);
        }
    }
}
