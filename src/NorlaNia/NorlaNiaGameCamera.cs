/*
 * Tracks the enabled game camera in a static Instance and exposes the mouse position in world
 * space. ScreenShotInto renders that camera once into a given render texture, optionally with its
 * blur post effect or only the Special0 layer, then restores the culling mask, depth mode, target
 * texture and aspect it changed.
 */
using ZalnoFen;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace NorlaNia
{
    /// <summary>
    /// ExecuteInEditMode makes OnEnable and OnDisable run in the editor too, so Instance is set
    /// there as well.
    /// </summary>
    [ExecuteInEditMode]
    public class NorlaNiaGameCamera : MonoBehaviour
    {
        public static NorlaNiaGameCamera Instance { get; private set; }

        private Camera camera;
        public Camera Camera
        {
            get
            {
                if (!camera)
                    return camera = GetComponent<Camera>();
                else
                    return camera;
            }
        }

        /// <summary>
        /// Disables the post effect so blur appears only during ScreenShotInto.
        /// </summary>
        protected virtual void OnEnable()
        {
            Instance = this;
            GetComponent<PostEffectsBase>().enabled = false;
        }

        /// <summary>
        /// Clears Instance only if it still points here, so disabling an older camera does not
        /// remove a newer one.
        /// </summary>
        protected virtual void OnDisable()
        {
            if (Instance == this)
                Instance = null;
        }


        /// <summary>
        /// Converts the mouse position with the camera's projection; assigning to Vector2 drops z.
        /// </summary>
        public Vector2 MouseWorldPoint
        {
            get
            {
                return Camera.ScreenToWorldPoint(Input.mousePosition);
            }
        }

        /// <summary>
        /// Saves the camera settings before changing them for one Render call. Each change is
        /// undone after rendering so the live camera keeps drawing as before.
        /// </summary>
        public void ScreenShotInto(RenderTexture renderTexture, bool useBlur=false, bool specialOnly=false)
        {
            var blurEffect = GetComponent<PostEffectsBase>();
            int cullingMask = Camera.cullingMask;
            var depthMode = Camera.depthTextureMode;
            var previousTexture = Camera.targetTexture;
            var aspectForcer = GetComponent<CameraAspectForcer>();
            if (specialOnly)
                Camera.cullingMask = LayerMask.GetMask("Special0");

            aspectForcer.CorrectAspect(renderTexture.width, renderTexture.height);
            Camera.targetTexture = renderTexture;
            blurEffect.enabled = useBlur;
            camera.depthTextureMode = DepthTextureMode.None;
            Camera.Render();
            blurEffect.enabled = false;
            camera.depthTextureMode = depthMode;
            Camera.targetTexture = previousTexture;
            Camera.cullingMask = cullingMask;
            aspectForcer.CorrectAspect();
        }
    }
}
