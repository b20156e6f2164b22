/*
 * Gives the blur base class the attached Image's material, caching the Image component on first
 * access.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia {
    [RequireComponent(typeof(Image))]
    public class ImageBlurBehaviour : BlurBehaviour {
        
            private Image image;
            private Image Image {
                get { return image ? image : (image = GetComponent<Image>()); }
            }

            public override Material BlurMaterial {
                get { return Image.material; }
            }
        
    }
}
