/*
 * Keeps a shared static list of cameras and switches which one is enabled. Each instance registers
 * itself in Awake. A default camera goes to the front of the list and is enabled; any other camera
 * is appended and disabled. ActivateNextCamera steps through the list by index with wraparound,
 * and Activate disables every other entry before it enables the chosen camera and publishes it as
 * LiveCamera. Instances remove themselves from the list when destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZalnoFen
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Camera))]
    public class ABCameraBehaviour : MonoBehaviour
    {
        private static List<ABCameraBehaviour> availableCameras = new List<ABCameraBehaviour>();
        private static int currentIdx;

        [SerializeField]
        private bool defaultCamera;

        private Camera myCamera;
        public static ABCameraBehaviour LiveCamera { get; private set; }
        /// <summary>
        /// Wraps around the list: with three cameras and currentIdx 2, this returns index (2 + 1) %
        /// 3 = 0. It needs at least one registered camera.
        /// </summary>
        public static ABCameraBehaviour NextCamera { get { return availableCameras[(currentIdx + 1) % availableCameras.Count]; } }

        public static void ActivateNextCamera()
        {
            NextCamera.Activate();
        }

        /// <summary>
        /// Makes this the current camera: disables every other listed camera, then enables this one.
        /// </summary>
        protected virtual void Activate()
        {
            // The loop starts one past this camera's index and visits each other index once,
            // stopping when it wraps back to currentIdx.
            currentIdx = availableCameras.IndexOf(this);
            int otherIdx = (currentIdx + 1) % availableCameras.Count;
            while (otherIdx != currentIdx)
            {
                availableCameras[otherIdx].Deactivate();
                otherIdx = (otherIdx + 1) % availableCameras.Count;
            }

            myCamera.enabled = true;
            LiveCamera = this;
        }

        protected virtual void Deactivate()
        {
            myCamera.enabled = false;
        }

        protected virtual void Awake()
        {
            myCamera = GetComponent<Camera>();
            if (defaultCamera)
            {
                // Inserting at index 0 shifts every earlier entry up one place, so index 0 is this
                // camera and currentIdx matches it.
                availableCameras.Insert(0, this);
                currentIdx = 0;
                LiveCamera = this;
                myCamera.enabled = true;
            }
            else
            {
                availableCameras.Add(this);
                myCamera.enabled = false;
            }
        }

        protected virtual void OnDestroy()
        {
            // Removal shifts all later entries down one index.
            availableCameras.Remove(this);
        }
    }
}
