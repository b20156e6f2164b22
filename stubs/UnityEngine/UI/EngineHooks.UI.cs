// Stand-in for the engine's reset of UI and rendering statics between runs (EngineHooks.ResetUI).
namespace UnityEngine
{
    internal static partial class EngineHooks
    {
        static partial void ResetUI()
        {
            EventSystems.EventSystem.ResetAll();
            UI.Graphic.ResetDefaults();
            Shader.ResetFound();
            RenderTexture.active = null;
        }
    }
}
