// Stand-in for UnityEngine's Screen, Resolution, Cursor, CursorMode, CursorLockMode, QualitySettings and RenderSettings.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        // The display this stand-in pretends to have, and the modes it offers.
        static readonly Resolution[] modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1366, height = 768, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 }
        };

        static int w, h, rate;
        static bool full;

        static Screen() { Reset(); }

        internal static void Reset()
        {
            w = 1920; h = 1080; rate = 60; full = true;
        }

        public static int width => w;
        public static int height => h;
        public static bool fullScreen { get => full; set => full = value; }
        public static Resolution[] resolutions => (Resolution[])modes.Clone();
        public static Resolution currentResolution => new Resolution { width = w, height = h, refreshRate = rate };

        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen, 0);
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            // The new size and mode take effect at once here, while Unity applies a resolution
            // change only when the current frame ends.
            w = width; h = height; full = fullscreen;
            if (preferredRefreshRate > 0) rate = preferredRefreshRate;
        }
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }

        // No hardware cursor here; the image is only remembered.
        internal static Texture2D texture;
        internal static Vector2 hotspot;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
            Cursor.hotspot = hotspot;
        }

        internal static void Reset()
        {
            visible = true;
            lockState = CursorLockMode.None;
            texture = null;
            hotspot = Vector2.zero;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;

        internal static void Reset() { vSyncCount = 1; }
    }

    public static class RenderSettings
    {
        static readonly Color defaultAmbient = new Color(0.212f, 0.227f, 0.259f, 1f);

        public static Color ambientLight { get; set; } = defaultAmbient;

        internal static void Reset() { ambientLight = defaultAmbient; }
    }
}
