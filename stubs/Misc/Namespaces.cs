// Stand-in for outside libraries' namespaces that the game's files import but use nothing from
// (Spine, AllIn1SpriteShader, Elringus.SpriteDicing, Localization, Global.Helpers, UnityEngine.AI). An empty namespace is not
// written into the assembly, so each holds one internal, unused marker type that only makes the namespace exist
// for the game's `using` directives.
namespace Spine { internal static class NamespaceMarker { } }
namespace AllIn1SpriteShader { internal static class NamespaceMarker { } }
namespace Elringus.SpriteDicing { internal static class NamespaceMarker { } }
namespace Localization { internal static class NamespaceMarker { } }
namespace Global.Helpers { internal static class NamespaceMarker { } }
namespace UnityEngine.AI { internal static class NamespaceMarker { } }
