/*
 * On each LateUpdate, copies all settings from another camera onto this one. It then optionally
 * restores this camera's own clear flags, depth and culling mask. Running in LateUpdate picks up
 * changes made to the source camera during Update. Nothing happens while copyFrom is unset.
 */
using UnityEngine;

namespace ZalnoFen
{
    [RequireComponent(typeof(Camera))]
    public class CameraCopyBehaviour : MonoBehaviour
    {
        [SerializeField]
        private Camera copyFrom;
        [SerializeField]
        private bool keepClearFlags = true;
        [SerializeField]
        private bool keepDepth = true;
        [SerializeField]
        private bool keepCullingMask = true;
        private Camera targetCamera;

        protected virtual void Awake()
        {
            targetCamera = GetComponent<Camera>();
        }

        protected virtual void LateUpdate()
        {
            if (copyFrom)
            {
                // These values must be saved before CopyFrom overwrites them with the source
                // camera's values.
                var prevDepth = targetCamera.depth;
                var oldFlags = targetCamera.clearFlags;
                var cullingMask = targetCamera.cullingMask;
                targetCamera.CopyFrom(copyFrom);
                if (keepClearFlags) targetCamera.clearFlags = oldFlags;
                if (keepDepth) targetCamera.depth = prevDepth;
                if (keepCullingMask) targetCamera.cullingMask = cullingMask;
            }
        }
    }
}
