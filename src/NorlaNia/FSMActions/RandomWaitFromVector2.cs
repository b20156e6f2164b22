/*
 * Holds a state open for a random duration drawn between range.x and range.y, then finishes and
 * sends finishEvent. The duration is chosen on entry. OnUpdate either adds scaled frame time to a
 * timer or, with realTime, measures real time since entry. The action ends once the timer reaches
 * the duration.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;
using Random = UnityEngine.Random;

namespace NorlaNia.FSMActions
{
    [ActionCategory(ActionCategory.StateMachine)]
    [Tooltip("Delays a State from finishing by a random time. NOTE: Other actions continue, but FINISHED can't happen before Time.")]
    public class RandomWaitFromVector2 : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Minimum amount of time to wait.")]
        public FsmVector2 range;

        [Tooltip("Event to send when timer is finished.")]
        public FsmEvent finishEvent;

        [Tooltip("Ignore time scale.")]
        public bool realTime;

        /// <summary>
        /// Real-time stamp taken on entry, read only in realTime mode.
        /// </summary>
        private float startTime;

        private float timer;

        private float time;

        public override void Reset()
        {
            this.range = new Vector2(0.0f, 1.0f);
            this.finishEvent = null;
            this.realTime = false;
        }

        public override void OnEnter()
        {
            this.time = Random.Range(range.Value.x, range.Value.y);
            
            // A zero or negative draw, e.g. from range (-1, 0), ends the wait at once.
            if (this.time <= 0.0)
            {
                this.Fsm.Event(this.finishEvent);
                this.Finish();
            }
            else
            {
                this.startTime = FsmTime.RealtimeSinceStartup;
                this.timer = 0.0f;
            }
        }

        public override void OnUpdate()
        {
            if (this.realTime)
                this.timer = FsmTime.RealtimeSinceStartup - this.startTime;
            else
                this.timer += UnityEngine.Time.deltaTime;
            // With time 0.5 at a steady 60 frames a second and time scale 1, scaled mode ends on
            // about the 30th update.
            if (this.timer < this.time)
                return;
            this.Finish();
            if (this.finishEvent == null)
                return;
            this.Fsm.Event(this.finishEvent);
        }
    }
}
