// Stand-in plumbing: hooks through which the other stand-in areas join the frame loop and StandIn.Reset.
namespace UnityEngine
{
    internal static partial class EngineHooks
    {
        static partial void InputBeginFrame();
        static partial void PhysicsStep();
        static partial void TweenUpdate();
        static partial void ResetMath();
        static partial void ResetUI();
        static partial void ResetMedia();
        static partial void ResetTween();
        static partial void ResetFungus();
        static partial void ResetPlayMaker();
        static partial void ResetSmallLibs();

        internal static void CallInputBeginFrame() { InputBeginFrame(); }
        internal static void CallPhysicsStep() { PhysicsStep(); }
        internal static void CallTweenUpdate() { TweenUpdate(); }

        internal static void CallResets()
        {
            ResetMath();
            ResetUI();
            ResetMedia();
            ResetTween();
            ResetFungus();
            ResetPlayMaker();
            ResetSmallLibs();
        }
    }
}
