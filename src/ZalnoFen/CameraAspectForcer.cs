/*
 * Letterboxes or pillarboxes a camera so its viewport keeps a fixed aspect ratio. The viewport is
 * recomputed every frame, including in edit mode. The code compares the window's aspect to the
 * target, shrinks the height or width of the normalized viewport rect, centers the result, and
 * stores it in Rect.
 */
using UnityEngine;

namespace ZalnoFen
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    public class CameraAspectForcer : MonoBehaviour
    {
        public Rect Rect { get; private set; }

        [SerializeField]
        private float targetAspect = 1.7777778f;

        protected virtual void Update()
        {
            CorrectAspect();
        }

        public virtual void CorrectAspect()
        {
            CorrectAspect(Screen.width, Screen.height);
        }

        public virtual void CorrectAspect(float width, float height)
        {
            // A ratio below 1 means the window is narrower than the target. For example, a target
            // of 1.7778 and a 1024x768 window (aspect 1.333) give a ratio of 0.75.
            float windowaspect = (width / height) / targetAspect;

            Camera cam = GetComponent<Camera>();
            if (windowaspect < 1.0f)
            {
                var adjusted = cam.rect;
                adjusted.width = 1.0f;
                // With the ratio 0.75, the height becomes 0.75 and y becomes 0.125, which leaves
                // equal bands above and below.
                adjusted.height = windowaspect;
                adjusted.x = 0;
                adjusted.y = (1.0f - windowaspect) / 2.0f;
                cam.rect = Rect = adjusted;
            }
            else
            {
                // With a wider window, for example a ratio of 1.333, the scale is 0.75, so the
                // width becomes 0.75 and x becomes 0.125.
                float scale = 1.0f / windowaspect;
                var adjusted = cam.rect;
                adjusted.width = scale;
                adjusted.height = 1.0f;
                adjusted.x = (1.0f - scale) / 2.0f;
                adjusted.y = 0;
                cam.rect = Rect = adjusted;
            }
        }
    }
}
