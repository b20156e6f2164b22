/*
 * Copies the sorting layer, sorting order and sprite from a source SpriteRenderer onto this
 * object's own renderer, each part switched by its own flag. Copying happens on enable, and also
 * every LateUpdate when onlyOnEnable is off, in both the editor and play mode.
 */
using UnityEngine;
using NaughtyAttributes;

namespace NorlaNia
{
    [RequireComponent(typeof(SpriteRenderer))]
    [ExecuteInEditMode]
    public class SpriteRendererParameterInheriter : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer source;

        [SerializeField]
        private bool onlyOnEnable = true;

        [SerializeField]
        private bool applyLayer;

        [SerializeField]
        private bool applyOrder;

        [SerializeField]
        private bool applySprite;

        private SpriteRenderer spriteRenderer;
        private SpriteRenderer SpriteRenderer
        {
            get
            {
                // Cached on first use; Unity's bool test also fetches the renderer again if the
                // cached one was destroyed.
                if(!spriteRenderer)
                {
                    return spriteRenderer = GetComponent<SpriteRenderer>(); 
                }

                return spriteRenderer;
            }
        }

        protected void OnEnable()
        {
            Apply();
        }

        protected void LateUpdate()
        {
            // LateUpdate runs after every Update, so per-frame copying picks up any change the
            // source made that frame.
            if(!onlyOnEnable)
            {
                Apply();
            }
        }

        [Button]
        public void Apply()
        {
            // Without a source or a renderer, nothing is copied.
            if(!source)
            {
                return;
            }

            if(!SpriteRenderer)
            {
                return;
            }
            
            if(applyLayer)
            {
                SpriteRenderer.sortingLayerID = source.sortingLayerID;
            }

            if(applyOrder)
            {
                SpriteRenderer.sortingOrder = source.sortingOrder;
            }

            if(applySprite)
            {
                SpriteRenderer.sprite = source.sprite;
            }
        }
    }
}
