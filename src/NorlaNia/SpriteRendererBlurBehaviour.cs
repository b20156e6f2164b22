/*
 * Gives the blur base class the attached SpriteRenderer's material, caching the renderer on first
 * access. Renderer.material returns this renderer's own material instance.
 */
using UnityEngine;

namespace NorlaNia {
    [RequireComponent(typeof(SpriteRenderer))]
    public class SpriteRendererBlurBehaviour : BlurBehaviour {

        private SpriteRenderer sr;
        private SpriteRenderer SpriteRenderer {
            get { return sr ? sr : (sr = GetComponent<SpriteRenderer>()); }
        }

        public override Material BlurMaterial {
            get { return SpriteRenderer.material; }
        }
    }
}
