// Stand-in plumbing: UMATH's part of the frame loop and of StandIn.Reset.
namespace UnityEngine
{
    internal static partial class EngineHooks
    {
        static partial void InputBeginFrame() { Input.BeginFrame(); }

        static partial void PhysicsStep() { Physics2D.Step(); }

        static partial void ResetMath()
        {
            Random.ResetState();
            Input.Reset();
            Screen.Reset();
            Cursor.Reset();
            QualitySettings.Reset();
            RenderSettings.Reset();
            Physics2D.Reset();
            Social.Reset();
        }
    }
}
