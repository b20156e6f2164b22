/*
 * Each LateUpdate copies the SpriteRenderer's current sprite onto the UI Image on the same object,
 * so any change to the SpriteRenderer's sprite is mirrored on the Image. Both components are
 * required and fetched lazily.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia {
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(SpriteRenderer))]
    public class SpriteToImageCopier : MonoBehaviour {
        private Image image;

        private Image Image {
            get {
                if (!image) {
                    return image = GetComponent<Image>();
                }

                return image;
            }
        }

        private SpriteRenderer spriteRenderer;

        private SpriteRenderer SpriteRenderer {
            get {
                if (!spriteRenderer) {
                    return spriteRenderer = GetComponent<SpriteRenderer>();
                }

                return spriteRenderer;
            }
        }

        private void LateUpdate() {
            Image.sprite = SpriteRenderer.sprite;
        }
    }
}
