/*
 * Every LateUpdate, in edit mode as well as play mode, sets the RectTransform pivot to the
 * sprite's own pivot expressed as a fraction of its size.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Image))]
    public class ImagePivotInheriter : MonoBehaviour
    {
        private Sprite sprite;

        private Image image;
        private Image Image
        {
            get
            {
                if (!image)
                    return image = GetComponent<Image>();
                return image;
            }
        }
        
        private RectTransform RectTransform => transform as RectTransform;

        /// <summary>
        /// Shown in the inspector for inspection only; these values are not serialized.
        /// </summary>
        [ShowNonSerializedField]
        private float pixelsPerUnit;
        [ShowNonSerializedField]
        private Vector2 spritePivot;
        [ShowNonSerializedField]
        private Vector3 spriteSize;

        private void LateUpdate()
        {
            if (Image && Image.sprite)
            {
                sprite = Image.sprite;
                pixelsPerUnit = sprite.pixelsPerUnit;
                spritePivot = sprite.pivot;
                // bounds.size is in world units, and multiplying by pixelsPerUnit converts it to
                // pixels to match sprite.pivot. A 200×100 px sprite with pivot (50, 25) gives a
                // pivot of (0.25, 0.25).
                spriteSize = sprite.bounds.size * pixelsPerUnit;
                RectTransform.pivot = new Vector2(spritePivot.x/spriteSize.x, spritePivot.y/spriteSize.y);
            }
        }
    }
}
