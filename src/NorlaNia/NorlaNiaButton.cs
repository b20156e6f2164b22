/*
 * A Button that exposes its protected pressed state as a public read-only property.
 */
using UnityEngine.UI;

namespace NorlaNia
{
    public class NorlaNiaButton : Button
    {
        public bool Pressed => IsPressed();
    }
}
