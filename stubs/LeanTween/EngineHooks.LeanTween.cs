// Stand-in hooks: LeanTween (and Koreographer) in the engine stand-in's frame loop and reset.
namespace UnityEngine
{
    internal static partial class EngineHooks
    {
        static partial void TweenUpdate()
        {
            LeanTween.update();
        }

        static partial void ResetTween()
        {
            LeanTween.ResetStatics();
            SonicBloom.Koreo.Koreographer.ResetStatics();
        }
    }
}
