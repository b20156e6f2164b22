/*
 * Animates a texture by swapping the main texture of the renderer's shared material at a fixed
 * rate. Changing the shared material changes every renderer that uses it. Each enable restarts at
 * the first texture.
 */
using UnityEngine;

namespace NorlaNia
{
    [RequireComponent(typeof(Renderer))]
    public class SharedMaterialTextureCycler : MonoBehaviour
    {

        [SerializeField]
        private Texture2D[] textures;

        [SerializeField]
        private float fps = 12f;
        
        private int idx;
        /// <summary>
        /// Seconds per frame, derived from fps in Awake. At 12 fps it is about 0.083 seconds.
        /// </summary>
        private float spf;
        private Material sharedMat;
		private float timer;

        private void Awake()
        {
            var rend = GetComponent<Renderer>();
            sharedMat = rend.sharedMaterial;
            if(!sharedMat)
            {
                Debug.LogError("No shared material found; disabling.");
                // Disabling here also skips Update, which reads sharedMat without checking it.
                base.enabled = false;
            }
            spf = 1f / fps;
        }

        private void OnEnable()
        {
            idx = 0;
            timer = 0f;
            if (sharedMat)
            {
                sharedMat.mainTexture = textures[idx];
            }
        }

        private void Update()
        {
            timer += Time.deltaTime;
            // Resetting to zero rather than subtracting spf drops the leftover time, so at most
            // one frame advances per Update. The modulo wraps back to texture 0 after the last
            // one.
            if(timer > spf)
            {
                idx = (idx + 1) % textures.Length;
                sharedMat.mainTexture = textures[idx];
                timer = 0f;
			}
        }
    }
}
