// Stand-in for SpriteDicing's DicedSpriteRenderer and DicedSprite (no mesh is built; the renderer only holds its sprite).
using UnityEngine;

namespace SpriteDicing
{
    // A diced sprite asset, named after its source sprite.
    public class DicedSprite : ScriptableObject
    {
        public string Name
        {
            get { return name; }
        }
    }

    public class DicedSpriteRenderer : MonoBehaviour
    {
        [SerializeField]
        private DicedSprite dicedSprite = null;

        public DicedSprite DicedSprite
        {
            get { return dicedSprite; }
            set { dicedSprite = value; }
        }
    }
}
