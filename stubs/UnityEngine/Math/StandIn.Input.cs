// Stand-in host part: drives Input's keys and mouse for tests and the start (never called by the game).
namespace UnityEngine
{
    public static partial class StandIn
    {
        // Held from the next frame until KeyUp.
        public static void KeyDown(KeyCode key) { Input.held.Add(key); Input.releaseNextFrame.Remove(key); }

        // Released at the next frame.
        public static void KeyUp(KeyCode key) { Input.held.Remove(key); }

        // Down at the next frame, up at the one after.
        public static void PressKey(KeyCode key) { Input.held.Add(key); Input.releaseNextFrame.Add(key); }

        public static void MouseMove(Vector3 screenPosition) { Input.mousePosition = screenPosition; }

        public static void MouseDown(int button = 0) => KeyDown(KeyCode.Mouse0 + button);

        public static void MouseUp(int button = 0) => KeyUp(KeyCode.Mouse0 + button);

        // Moves there and presses the button for one frame (down at the next frame, up at the one after).
        public static void Click(Vector3 screenPosition, int button = 0)
        {
            MouseMove(screenPosition);
            PressKey(KeyCode.Mouse0 + button);
        }

        // Puts the mouse over a world point as seen by Camera.main.
        public static void MouseWorld(Vector2 world)
        {
            Camera cam = Camera.main;
            Vector3 s = cam.WorldToScreenPoint(new Vector3(world.x, world.y, 0f));
            MouseMove(new Vector3(s.x, s.y, 0f));
        }
    }
}
