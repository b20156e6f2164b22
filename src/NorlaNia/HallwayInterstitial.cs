/*
 * Turns drag-panning progress into story events for a hallway walk. Start sorts the breakpoints by
 * threshold and subscribes to the panner. Each Progress report toggles the walking animation and
 * fires, once each, the blocks of breakpoints whose threshold has been passed. Reaching the end
 * stops the panner, plays a bow and runs the finish block.
 */
using System;
using UnityEngine;
using NaughtyAttributes;
using Fungus;

namespace NorlaNia {
    public class HallwayInterstitial : MonoBehaviour
    {
        [SerializeField]
        ClickDragPanner panner;
        [SerializeField]
        Animator bubAnimator;
        [SerializeField]
        Flowchart flowchart;
        [SerializeField]
        string finishBlockName;

        [Serializable]
        public class HallwayBreakpoint
        {
            /// <summary>
            /// An auto-property is not serialized, so every breakpoint starts incomplete on each
            /// run.
            /// </summary>
            public bool Complete { get; set; }
            public float progress = 0.175190252f;
            public string blockName = "";
        }

        [SerializeField]
        HallwayBreakpoint[] breakpoints;

        [ShowNonSerializedFieldAttribute]
        float progress;
        [ShowNonSerializedFieldAttribute]
        Vector3 posDelta;

        private void Start()
        {
            // Sorting keeps blocks firing in ascending order when one report jumps past several
            // thresholds.
            Array.Sort(breakpoints, (a, b) => a.progress.CompareTo(b.progress));
            panner.Progress += Panner_Progress;
            panner.DragHold += Panner_DragHold;
            panner.StopDrag += Panner_StopDrag;
        }

        private void Panner_StopDrag()
        {
            bubAnimator.SetBool("Walking", false);
        }

        private void Panner_DragHold()
        {
            bubAnimator.SetBool("Walking", false);
        }

        private void Panner_Progress(float progress, Vector3 posDelta)
        {
            this.progress = progress;
            this.posDelta = posDelta;

            bubAnimator.SetBool("Walking", !Mathf.Approximately(posDelta.sqrMagnitude, 0));
            // The end case returns early, so breakpoints not yet passed are not fired by this
            // report.
            if (Mathf.Approximately(progress, 1))
            {
                panner.gameObject.SetActive(false);
                bubAnimator.SetTrigger("Bow");
                flowchart.ExecuteBlock(finishBlockName);
                return;
            }
            foreach (var breakpoint in breakpoints)
            {
                // The comparison is strict: a progress exactly equal to a threshold does not fire
                // it yet.
                if (!breakpoint.Complete && progress > breakpoint.progress)
                {
                    breakpoint.Complete = true;
                    flowchart.ExecuteBlock(breakpoint.blockName);
                }
            }
        }
    }
}
