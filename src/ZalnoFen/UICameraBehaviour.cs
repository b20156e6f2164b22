/*
 * Keeps a single UI camera reachable through a static Instance, raises OnEnter when one registers,
 * and renders that camera offscreen for screenshots. The first instance to run Awake becomes
 * Instance; later ones return early, and in play mode they also destroy their component.
 * ScreenShotInto renders into a supplied texture at that texture's aspect, with optional blur.
 * GetScreenshot renders only the screenshot layers into screenshotTexture and reads them back as a
 * new Texture2D. Both restore the camera's settings afterward.
 */
using ZalnoFen;
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace ZalnoFen
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    public class UICameraBehaviour : MonoBehaviour
    {
        public static UICameraBehaviour Instance { get; private set; }
        public static event Action<UICameraBehaviour> OnEnter;

        public LayerMask screenShotMask;
        public RenderTexture screenshotTexture;


        public Camera Camera
        {
            get
            {
                if (!camera)
                    return camera = GetComponent<Camera>();

                return camera;
            }
        }

        Camera camera;

        protected virtual void Awake()
        {
            // In edit mode a duplicate is not destroyed. It is simply left unregistered.
            if (Instance != null)
            {
                if (Application.isPlaying)
                    Destroy(this);

                return;
            }

            Instance = this;
            if (OnEnter != null) OnEnter(this);
        }

        protected virtual void OnDestroy()
        {
            // Only the registered instance clears Instance, so destroying a duplicate leaves
            // Instance in place.
            if (Instance == this)
                Instance = null;
        }

        /// <summary>
        /// Expects a PostEffectsBase and a CameraAspectForcer on the same object. The viewport is
        /// fitted to the texture's size for the render and then refitted to the screen. The blur
        /// component ends disabled whatever its earlier state was.
        /// </summary>
        public void ScreenShotInto(RenderTexture renderTexture, bool useBlur = false)
        {
            var blur = GetComponent<PostEffectsBase>();
            var mode = Camera.depthTextureMode;
            var origTarget = Camera.targetTexture;
            var aspect = GetComponent<CameraAspectForcer>();

            aspect.CorrectAspect(renderTexture.width, renderTexture.height);
            Camera.targetTexture = renderTexture;
            blur.enabled = useBlur;
            Camera.depthTextureMode = DepthTextureMode.None;

            Camera.Render();

            blur.enabled = false;
            Camera.depthTextureMode = mode;
            Camera.targetTexture = origTarget;

            aspect.CorrectAspect();
        }

        public Texture2D GetScreenshot()
        {
            if (!screenshotTexture)
                return null;

            var origMask = Camera.cullingMask;
            var rect = Camera.rect;
            var origTarget = Camera.targetTexture;

            // Uses the full viewport so that the letterboxed rect does not crop the capture.
            Camera.rect = new Rect(0, 0, 1, 1);
            Camera.cullingMask = screenShotMask;
            Camera.targetTexture = screenshotTexture;
            // Makes screenshotTexture the active render target, so ReadPixels reads from it. The
            // returned RGB24 texture without mipmaps is a new object on each call.
            RenderTexture.active = screenshotTexture;

            Texture2D screenshot = new Texture2D(screenshotTexture.width, screenshotTexture.height, TextureFormat.RGB24, false);

            Camera.Render();

            screenshot.ReadPixels(new Rect(0, 0, screenshotTexture.width, screenshotTexture.height), 0, 0);
            Camera.targetTexture = origTarget;
            // The active render target is reset to null rather than to its previous value.
            RenderTexture.active = null;
            Camera.cullingMask = origMask;
            Camera.rect = rect;

            return screenshot;
        }
    }
}
