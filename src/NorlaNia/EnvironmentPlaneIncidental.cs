/*
 * Slides a display object along local X from its starting position to endX over runTime seconds
 * when clicked. Clicks are ignored while a run is in progress, and each run restarts from the
 * start. It does not check SomethingIsRunning.
 */
using UnityEngine;

namespace NorlaNia
{
    public class EnvironmentPlaneIncidental: EnvironmentAction
    {
        [SerializeField]
        private GameObject display;

        [SerializeField]
        private float endX = 28f;

        [SerializeField]
        private float runTime = 10f;

        private bool running;

        private float startX;

        private float DisplayX 
        {
            get => this.display.transform.localPosition.x;
            set
            {
                Vector3 tempPos = this.display.transform.localPosition;
                tempPos.x = value;
                this.display.transform.localPosition = tempPos;
            }
}

        void Awake()
        {
            // The position at Awake is the fixed start, so each run resets to it even after an
            // earlier run left the object at endX.
            this.startX = DisplayX;
        }

        protected override void OnMouseUpAsButton() 
        {
            if (this.running)
            {
                return;
            }

            this.running = true;
            this.DisplayX = this.startX;

            LeanTween.moveLocalX(this.display, endX, runTime).setUseTwelveFps(true).setOnComplete(() =>
            {
                // Clearing the flag on completion is what lets the next click start a new run.
                this.running = false;
            });
        }
    }
}
