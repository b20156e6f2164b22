// Stand-in for UnityEngine's Input (keys and mouse as driven by StandIn), with the OnMouse* message dispatch.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, which reads the devices, this stub reports only what the host puts into held
    /// and releaseNextFrame. GetKeyDown and GetKeyUp change only when BeginFrame runs.
    /// </summary>
    public static class Input
    {
        // Keys (and mouse buttons as KeyCode.Mouse0..) held now, held last frame, and released at the next frame.
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> prevHeld = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> releaseNextFrame = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> releaseNow = new HashSet<KeyCode>();

        static Vector3 mouse;
        static Vector3 prevMouse;
        static Collider2D hover;
        static Collider2D pressed;

        public static Vector3 mousePosition { get => mouse; internal set => mouse = value; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;

        internal static void Reset()
        {
            held.Clear(); prevHeld.Clear(); down.Clear(); up.Clear(); releaseNextFrame.Clear(); releaseNow.Clear();
            mouse = prevMouse = Vector3.zero;
            hover = pressed = null;
        }

        // Frame start: releases one-frame presses, computes the edges, then sends the OnMouse* messages.
        internal static void BeginFrame()
        {
            foreach (var k in releaseNow) held.Remove(k);
            releaseNow.Clear();
            releaseNow.UnionWith(releaseNextFrame);
            releaseNextFrame.Clear();

            down.Clear(); up.Clear();
            foreach (var k in held) if (!prevHeld.Contains(k)) down.Add(k);
            foreach (var k in prevHeld) if (!held.Contains(k)) up.Add(k);
            prevHeld.Clear();
            prevHeld.UnionWith(held);

            DispatchMouse();
            prevMouse = mouse;
        }

        static void DispatchMouse()
        {
            Collider2D now = null;
            // Only Camera.main is hit-tested here, whereas Unity's mouse messages go through every
            // enabled camera in turn.
            Camera cam = Camera.main;
            if (cam != null)
            {
                Vector2 world = cam.ScreenToWorldPoint(mouse);
                float best = float.PositiveInfinity;
                foreach (var c in Physics2D.ActiveColliders())
                {
                    if (c.gameObject.layer == 2 || (cam.cullingMask & (1 << c.gameObject.layer)) == 0) continue;
                    if (c.isTrigger && !Physics2D.queriesHitTriggers) continue;
                    if (!c.OverlapPoint(world)) continue;
                    float z = Vector3.Dot(c.transform.position - cam.transform.position, cam.transform.forward);
                    if (z < best) { best = z; now = c; }
                }
            }

            if (hover != now)
            {
                if (hover != null) Send(hover, "OnMouseExit");
                hover = now;
                if (hover != null) Send(hover, "OnMouseEnter");
            }
            if (hover != null) Send(hover, "OnMouseOver");

            if (GetMouseButtonDown(0) && hover != null)
            {
                pressed = hover;
                Send(pressed, "OnMouseDown");
            }
            else if (pressed != null && GetMouseButton(0))
            {
                Send(pressed, "OnMouseDrag");
            }
            if (GetMouseButtonUp(0) && (object)pressed != null)
            {
                Collider2D p = pressed;
                pressed = null;
                if (p != null && p == hover) Send(p, "OnMouseUpAsButton");
                if (p != null) Send(p, "OnMouseUp");
            }
        }

        static void Send(Collider2D c, string message)
        {
            if (c != null && c.gameObject.activeInHierarchy)
                c.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        }
    }
}
