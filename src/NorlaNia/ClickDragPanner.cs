/*
 * Pans a target object when this object's collider is clicked and dragged, moving it by the
 * pointer's per-frame world-space motion and clamping it inside bounds. OnMouseDown seeds the
 * pointer and starts the drag, Update applies each frame's delta and raises Progress, and release,
 * disabling or a running environment action ends it.
 */
using UnityEngine;
using System;
using NaughtyAttributes;

namespace NorlaNia {


    [RequireComponent(typeof(Collider2D))]
    public class ClickDragPanner : EnvironmentAction {
        [SerializeField]
        Camera rayCamera;
        [SerializeField]
        Rect bounds;
        [SerializeField]
        GameObject moveThis;
        [SerializeField]
        bool invert;

        Camera selectedCamera;

        public event Action StartDrag, StopDrag;
        public event Action<float, Vector3> Progress;
        public event Action DragHold;

        [ShowNonSerializedField]
        bool dragging;
        [ShowNonSerializedField]
        Vector3 lastPos, currentPos, objPos, delta;
        [ShowNonSerializedField]
        Vector2 normalized;


        protected void Start() {
            selectedCamera = (rayCamera) ? rayCamera : Camera.main;
            // Without a target there is nothing to move, so the component turns itself off.
            if(!moveThis) enabled = false;
        }




        protected void Update() {
            if(SomethingIsRunning && dragging) {
                dragging = false;
                StopDrag?.Invoke();
            }
            if(dragging) {
                Vector3 startPos = moveThis.transform.localPosition;

                lastPos = currentPos;
                currentPos = GetMouseWorldPos();

                // Old minus new moves the object against the pointer, e.g. pointer x going from 2
                // to 3 gives delta -1; invert reverses this.
                delta = lastPos - currentPos;
                if(invert) {
                    delta *= -1f;
                }
                objPos = moveThis.transform.localPosition;

                objPos += delta;
                // PointToNormalized clamps to 0..1, so the object stays inside bounds, and the 2D
                // round trip sets local z to 0; e.g. bounds 0..10 and x 12 lands at x 10.
                normalized = Rect.PointToNormalized(bounds, objPos);
                // Progress receives the larger normalized coordinate and start minus end position,
                // the reverse of this frame's move.
                var max = Mathf.Max(normalized.x, normalized.y);
                Vector3 endPos = moveThis.transform.localPosition = Rect.NormalizedToPoint(bounds, normalized);

                Progress?.Invoke(max, startPos - endPos);
            }
        }

        protected void OnDisable() { dragging = false; }



        protected void OnMouseUp() {
            if(dragging) {
                dragging = false;
                StopDrag?.Invoke();
            }
        }

        protected override void OnMouseDown() {
            if(!dragging) {
                // Seeding currentPos makes the first Update's delta start from the click point.
                currentPos = GetMouseWorldPos();
                dragging = true;
                StartDrag?.Invoke();
            }
        }

        protected void OnMouseDrag() {
            if(dragging) DragHold?.Invoke();
        }

        Vector3 GetMouseWorldPos() {
            return selectedCamera.ScreenToWorldPoint(Input.mousePosition);
        }
    } // End ClickDragPanner class
} // End NorlaNia namespace
