// Stand-in for UnityEngine's LayerMask (a fixed table of the game's layer names).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        // The project's layers: Unity's built-ins plus the user layers the game names.
        static readonly string[] Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Special0", "Special1", "Obstacle", "DestructionZone"
        };

        int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(Names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }
}
