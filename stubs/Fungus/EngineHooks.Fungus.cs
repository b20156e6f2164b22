// Stand-in hook: resets Fungus's static state between runs.
namespace UnityEngine
{
    internal static partial class EngineHooks
    {
        static partial void ResetFungus()
        {
            Fungus.SayDialog.ActiveSayDialog = null;
            Fungus.SayDialog.speakingCharacter = null;
            Fungus.MenuDialog.ActiveMenuDialog = null;
            Fungus.CustomTag.activeCustomTags.Clear();
            Fungus.Character.ResetActiveCharacters();
            Fungus.WriterSignals.Reset();
            Fungus.StringSubstituter.ResetHandlers();
            Fungus.LuaStore.ResetInstance();
        }
    }
}
