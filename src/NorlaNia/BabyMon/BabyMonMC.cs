/*
 * Runs a round of the baby-monitor game: it spawns ghosts over time, tracks which are alive, and
 * keeps room brightness, the reveal color and the active effect in step with them. startNewRound
 * schedules random ghosts through a coroutine, and spawnGhost hands each new ghost the current
 * reveal color and effect. doEffect, driven by the buttons, switches effects and brightness and
 * rebroadcasts the effect to every live ghost. Update dims the room, maps brightness to a reveal
 * color, and refreshes the mask and meter. Ghosts report back through GhostReachedBaby or
 * GhostDied, which lower the remaining count mirrored into the PlayMaker FSM.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorlaNia.BabyMon
{
	public class BabyMonMC : MonoBehaviour
	{
        /// <summary>
        /// revealColors and revealColorGradientPoints are read as parallel arrays: point i is the
        /// lowest brightness at which color i applies.
        /// </summary>
        [SerializeField]
        private Color[] revealColors;
        [SerializeField]
        private float[] revealColorGradientPoints;

        private Color revealColor;

        [SerializeField]
        private GameObject baby;

        [SerializeField]
        private GameObject[] ghostArchetypes;

        [SerializeField]
        private float roundTime;

        [SerializeField]
        private BoxCollider2D spawnPlusCollider;

        [SerializeField]
        private BoxCollider2D spawnMinusCollider;

        private Bounds spawnPlus;
        private Bounds spawnMinus;

        [SerializeField]
        private Animator lightEffectAnimator;

        [SerializeField]
        private Animator musicEffectAnimator;

        [SerializeField]
        private Animator mobileEffectAnimator;

        [SerializeField]
        private GameObject brightnessMask;
        [SerializeField]
        private GameObject brightnessMeterFill;

        [SerializeField]
        private BabyMonButtonControl buttonControl;

        public static readonly float BRIGHT_CHANGE_PER_CLICK = 0.1f;

        private int ghostsRemaining;

        private PlayMakerFSM playmakerFSM;

        private float brightness;

        public float Brightness
        {
            get {
                return brightness;
            }
        }

        /// <summary>
        /// Keeps the field and the FSM's ghostsRemaining variable in step. The FSM is looked up in
        /// Start, so this relies on Start having run.
        /// </summary>
        private void updateGhostsRemaining(int num)
        {
            this.ghostsRemaining = num;
            this.playmakerFSM.FsmVariables.GetFsmInt("ghostsRemaining").Value = num;
        }

        /// <summary>
        /// Each ghost gets a random archetype and a random spawn time in [0, roundTime). Sorting by
        /// time lets the coroutine wait only the gap between neighbors. Starting a round also
        /// resets effects and returns the room to dark.
        /// </summary>
        public void startNewRound(int numGhosts, float speedBoost)
        {
            this.updateGhostsRemaining(numGhosts);
            var items = new List<SpawnTab>();

            for (int i = 0; i < numGhosts; i++)
            {
                items.Add(new SpawnTab(ghostArchetypes[UnityEngine.Random.Range(0, ghostArchetypes.Length)],
                                        UnityEngine.Random.Range(0, this.roundTime),
                                        speedBoost));
            }

            items.Sort();

            StartCoroutine(SpawnGhostsCoroutine(items));

            this.doEffect("Reset");
        }

        /// <summary>
        /// protectButton names the button left untouched, so the button just pressed keeps its
        /// state.
        /// </summary>
        private void DisableEffects(String protectButton = null)
        {
            this.buttonControl.ResetAll(protectButton);
            this.musicEffectAnimator.SetBool("Active", false);
            this.lightEffectAnimator.SetBool("Active", false);
            this.mobileEffectAnimator.SetBool("Active", false);
        }

        private void spawnGhost(GameObject archetype, float speedBoost)
        {
            GameObject obj = Instantiate<GameObject>(archetype);

            // Points are drawn at random inside spawnPlus until one falls outside spawnMinus.
            Vector3 point;
            do
            {
                point = new Vector3(UnityEngine.Random.Range(this.spawnPlus.min.x, this.spawnPlus.max.x),
                                    UnityEngine.Random.Range(this.spawnPlus.min.y, this.spawnPlus.max.y),
                                    0);
            } while (spawnMinus.Contains(point));

            obj.transform.position = point;
            obj.SetActive(true);

            // New ghosts are told the current reveal color and effect, so they match the ghosts
            // already on screen.
            var behav = obj.GetComponent<BabyMonGhostMovement>();
            behav.NotifyOfRevealColor(this.revealColor);
            behav.NotifyOfEffect(this.notifyGhosts);
            behav.SpeedBoost(speedBoost);

            this.liveGhosts.Add(obj);
        }

        class SpawnTab : IComparable<SpawnTab>
        {

            public SpawnTab(GameObject archetype, float time, float speedBoost)
            {
                this.archetype = archetype;
                this.time = time;
                this.speedBoost = speedBoost;
            }

            public int CompareTo(SpawnTab other)
            {
                // A null entry sorts after any real one.
                if (other == null) return -1;

                return this.time.CompareTo(other.time);
            }

            public GameObject archetype;
            public float time;
            public float speedBoost;
        }

        private IEnumerator<WaitForSeconds> SpawnGhostsCoroutine(List<SpawnTab> spawns)
        {
            var lastTime = 0f;
            foreach (var tab in spawns)
            {
                // Waits only the gap since the previous spawn: times 1.0 and 2.5 give waits of 1.0
                // and then 1.5 seconds.
                yield return new WaitForSeconds(tab.time - lastTime);
                lastTime = tab.time;
                // The count is checked after each wait, so spawning stops once the remaining count
                // has reached zero.
                if (ghostsRemaining == 0)
                {
                    break;
                }
                spawnGhost(tab.archetype, tab.speedBoost);
            }
        }

        public void doEffect(string effect)
        {
            // Any effect except Reset stops the automatic dimming in Update, and Reset turns it
            // back on.
            this.darkRoom = false;

            if ("LightEffect".Equals(effect))
            {
                this.DisableEffects("Button-NightLight");

                lightEffectAnimator.SetBool("Active", true);
                this.notifyGhosts = "Light";
                // At exactly full brightness, switching to this effect lowers brightness by one
                // click step, from 1 to 0.9.
                if (brightness == 1)
                {
                    this.brightness -= BRIGHT_CHANGE_PER_CLICK;
                }
            }
            else if ("MobileEffect".Equals(effect))
            {
                this.DisableEffects("Button-Mobile");

                mobileEffectAnimator.SetBool("Active", true);
                this.notifyGhosts = "Mobile";
                if (brightness == 1)
                {
                    this.brightness -= BRIGHT_CHANGE_PER_CLICK;
                }
            }
            else if ("MusicEffect".Equals(effect))
            {
                this.DisableEffects("Button-Music");

                musicEffectAnimator.SetBool("Active", true);
                this.notifyGhosts = "Music";
                if (brightness == 1)
                {
                    this.brightness -= BRIGHT_CHANGE_PER_CLICK;
                }
            }
            else if ("Reset".Equals(effect))
            {
                this.darkRoom = true;
                this.DisableEffects();

                this.notifyGhosts = "";
            }
            else if ("BrightUpEffect".Equals(effect))
            {
                this.brightness = Mathf.Clamp(this.brightness + BRIGHT_CHANGE_PER_CLICK, 0, 1);
                Debug.Log(this.brightness);

                // Brightness above the gradient point at the last reveal color's index turns off
                // the other effects and makes Bright the effect that ghosts receive.
                if (this.brightness > this.revealColorGradientPoints[this.revealColors.Length - 1])
                {
                    this.DisableEffects();
                    this.notifyGhosts = "Bright";
                }
            }
            else if ("BrightDownEffect".Equals(effect))
            {
                this.brightness = Mathf.Clamp(this.brightness - BRIGHT_CHANGE_PER_CLICK, 0, 1);

                if (this.brightness > this.revealColorGradientPoints[this.revealColors.Length - 1])
                {
                    this.DisableEffects();
                    this.notifyGhosts = "Bright";
                }
                else if ("Bright".Equals(this.notifyGhosts))
                {
                    this.DisableEffects();
                    this.notifyGhosts = "";
                }
            }

            // Every live ghost receives the result, so ghosts whose weakness is not the new effect
            // stop taking damage.
            foreach (var ghost in this.liveGhosts)
            {
                ghost.GetComponent<BabyMonGhostMovement>().NotifyOfEffect(this.notifyGhosts);
            }

            Debug.Log("Effect: " + notifyGhosts);
        }

        public void NotifyAllGhostsOfRevealColor(Color c)
        {
            foreach (var ghost in this.liveGhosts)
            {
                ghost.GetComponent<BabyMonGhostMovement>().NotifyOfRevealColor(c);
            }
        }

        public void GhostReachedBaby(GameObject ghost)
        {
            // A ghost reaching the baby triggers the baby's GetWorse animation and sends HIT_GHOST
            // to the FSM before the ghost is counted as gone.
            var babyAnimator = this.baby.GetComponentInChildren<Animator>();
            babyAnimator.SetTrigger("GetWorse");
            this.playmakerFSM.SendEvent("HIT_GHOST");
            this.updateGhostsRemaining(this.ghostsRemaining - 1);
            this.liveGhosts.Remove(ghost);
            GameObject.Destroy(ghost);
        }

        public void GhostDied(GameObject ghost)
        {
            // An untracked ghost only causes a warning; the count still drops and the object is
            // still destroyed.
            if (!this.liveGhosts.Contains(ghost))
            {
                Debug.LogWarning("Notification of death of untracked ghost!");
            }
            this.updateGhostsRemaining(this.ghostsRemaining - 1);
            this.liveGhosts.Remove(ghost);
            GameObject.Destroy(ghost);
        }

        private float brightDeltaPerSec = 0.5f;
        private bool darkRoom = true;


        private string notifyGhosts = "";

        // Use this for initialization
        void Start()
        {
            this.playmakerFSM = this.gameObject.GetComponentInChildren<PlayMakerFSM>();

            this.spawnPlus = this.spawnPlusCollider.bounds;
            this.spawnMinus = this.spawnMinusCollider.bounds;
            // Stretching the exclusion box's depth to 100 means Contains effectively tests only x
            // and y for spawn points at z 0.
            var extents = this.spawnMinus.extents;
            extents.z = 100;
            this.spawnMinus.extents = extents;

            // liveGhosts and revealColor are set here, so rounds and effects must not start before
            // Start runs.
            this.liveGhosts = new List<GameObject>();
            this.revealColor = this.revealColors[0];
        }

        private List<GameObject> liveGhosts;

        // Update is called once per frame
        void Update()
        {

            // While the room is dark, brightness falls by 0.5 per second until it reaches 0.
            if (this.darkRoom)
            {
                var change = -Time.deltaTime * this.brightDeltaPerSec;
                this.brightness = Mathf.Clamp(this.brightness + change, 0, 1);
            }

            var newReveal = this.revealColors[0];
            var i = 0;
            // Picks the color of the highest gradient point not above brightness. With points 0,
            // 0.5 and 0.9 and brightness 0.6, color 1 is chosen; below the first point, color 0 is
            // kept.
            for (; i < this.revealColorGradientPoints.Length && this.brightness >= this.revealColorGradientPoints[i]; i++)
            {
                newReveal = this.revealColors[i];
            }

            // Ghosts are notified only when the color changes, not every frame.
            if (!newReveal.Equals(this.revealColor))
            {
                this.revealColor = newReveal;
                this.NotifyAllGhostsOfRevealColor(this.revealColor);
            }

            // The mask takes a fifth of the reveal color and fades from alpha 0.427 at brightness
            // 0 to fully clear at brightness 1.
            brightnessMask.GetComponent<SpriteRenderer>().color = new Color(
                this.revealColor.r * 0.2f, this.revealColor.g * 0.2f, this.revealColor.b * 0.2f, 0.427f * (1-brightness));

            // The meter's height grows linearly with brightness, from 4.56 at 0 to 254.56 at 1.
            this.brightnessMeterFill.transform.localScale = new Vector3(57.6f, 4.56f + brightness * 250f, 1);
            this.brightnessMeterFill.GetComponent<SpriteRenderer>().color = this.revealColor;
        }
    }
}
