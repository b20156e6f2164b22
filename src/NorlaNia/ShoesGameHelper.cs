/*
 * Runs the shoe-pairing rounds across a fixed set of drawers. AssignDrawers fills the drawers with
 * two of each shoe type not yet paired, a number of scares, and empties. ShowAllEmpty resets the
 * round and plays every drawer's empty opening. MarkShoeFound is called for each opened drawer and
 * compares it with the previous pick, held in lastShoeDrawer and RoundPair. A second drawer with
 * the same shoe type ends the round, adds the type to paired and lights that type's next two
 * hidden displays.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NorlaNia.FSMActions.ArraySet;
using ZalnoFen;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace NorlaNia {
    public class ShoesGameHelper : MonoBehaviour {
        [SerializeField]
        private float fadeTime = 0.5f;

        [SerializeField]
        private GameObject pat;

        // set to all shoes in Folly.Shoes
        [SerializeField]
        private ShoesDrawerBehaviour[] allDrawers;

        [SerializeField]
        private GameObject[] foundFlopsDisplays;
        [SerializeField]
        private GameObject[] foundShoesDisplays;

        [SerializeField]
        private GameObject[] foundSneakerDisplays;

        private ShoesDrawerBehaviour lastShoeDrawer;

        // set by fsm, "current" value of the shoe found, determines which drawer
        // is paired with the lastShoeDrawer
        public ShoesContents RoundPair { get; set; }
        public bool RoundOver { get; set; }

        private Animator patAnimator;

        // container to hold appropriate objects for shoe pairings
        private Dictionary<ShoesContents, GameObject[]>
            shoeDisplaysByType;

        private List<ShoesContents> paired = new List<ShoesContents>();

        private List<Coroutine> coroutines = new List<Coroutine>();

        private List<ShoesContents> assignedContents = new List<ShoesContents>();

        public IEnumerator ShowAllEmpty() {
            // Clearing the last drawer and setting RoundPair to UNASSIGNED makes the next
            // MarkShoeFound call start a fresh pair.
            lastShoeDrawer = null;
            this.RoundOver = false;
            this.coroutines.Clear();

            this.RoundPair = ShoesContents.UNASSIGNED;
            foreach (var d in this.allDrawers) {
                d.FoundPair = false;
                this.coroutines.Add(d.ShowNothing());
            }
            // ShowNothing returns null for a drawer that is already busy, and yielding that null
            // only waits one frame.
            foreach (var c in this.coroutines) {
                yield return c;
            }
        }

        private static readonly ShoesContents[] ShoeTypes = new ShoesContents[] {
            ShoesContents.FLOPS,
            ShoesContents.SHOE,
            ShoesContents.SNEAKER,
        };

        private static readonly ShoesContents[] ActualScares = new ShoesContents[] {
            ShoesContents.Blood,
            ShoesContents.Bugs,
            ShoesContents.Candle,
            ShoesContents.Cheshire,
            ShoesContents.DarkVortex,
            ShoesContents.Doll,
            ShoesContents.Eyeball,
            ShoesContents.GameBoy,
            ShoesContents.GhostHands,
            ShoesContents.GrossStuff,
            ShoesContents.Mirror,
            ShoesContents.OldHand,
            ShoesContents.OuijaGhost,
            ShoesContents.Skull,
            ShoesContents.Stairs,
        };

        /// <summary>
        /// Returns the next empty display for given 
        /// </summary>
        /// <returns>The next object for.</returns>
        /// <param name="shoeType">Shoe type.</param>
        private GameObject GetNextObjectFor(ShoesContents shoeType) {
            // Returns null when the type has no display array, or when every display already has
            // its SpriteRenderer enabled. Each display must carry a SpriteRenderer.
            GameObject[] display = null;
            this.shoeDisplaysByType.TryGetValue(shoeType, out display);
            if (display == null) {
                return null;
            }
            return display.FirstOrDefault(go => go.GetComponent<SpriteRenderer>().enabled == false);
        }

        private void Awake() {
            // Only the three shoe types get a display array, so GetNextObjectFor returns null for
            // any other contents.
            this.patAnimator = this.pat.GetComponent<Animator>();
            this.shoeDisplaysByType = new Dictionary<ShoesContents, GameObject[]>();
            this.shoeDisplaysByType[ShoesContents.FLOPS] = foundFlopsDisplays;
            this.shoeDisplaysByType[ShoesContents.SHOE] = foundShoesDisplays;
            this.shoeDisplaysByType[ShoesContents.SNEAKER] = foundSneakerDisplays;
        }

        public IEnumerator MarkShoeFound(ShoesDrawerBehaviour drawer) {
            var contentType = drawer.Contents;

            // A match needs a shoe of the same type as the previous shoe from a different drawer.
            // Opening the same drawer twice counts as a new first shoe.
            if (this.RoundPair == contentType && drawer != this.lastShoeDrawer && drawer.IsShoe) {
                // mark round over, pattern matched!
                this.RoundOver = true;
                // mark this pair as done, so it doesn't come up again
                this.paired.Add(contentType);
                // Both drawers are flagged before their contents run, so RunShowShoe passes Paired
                // as true to both shoe animators.
                drawer.FoundPair = true;
                this.lastShoeDrawer.FoundPair = true;
                // Both reveals start together, but only this drawer's coroutine is waited on
                // below.
                Coroutine contentsRunner =
                    this.StartCoroutine(drawer.RunContents());
                this.StartCoroutine(this.lastShoeDrawer.RunContents());

                // Half a second after the reveals start, pat's Happy bool is set while the
                // animations continue.
                yield return new WaitForSeconds(.5f);
                this.patAnimator.SetBool("Happy", true);

                yield return contentsRunner;

                // Enabling this display's SpriteRenderer before the next lookup is what makes the
                // second lookup return a different object. Each completed pair therefore needs two
                // hidden displays for its type.
                GameObject display = this.GetNextObjectFor(contentType);
                display.GetComponent<SpriteRenderer>().enabled = true;
                // This fade is not yielded, so it runs alongside the second fade, which is the
                // only one the method waits on.
                LeanTween.alpha(display, 1.0f, this.fadeTime).setEase(LeanTweenType.easeInOutQuad).GetEnumerator();

                display = this.GetNextObjectFor(contentType);
                display.GetComponent<SpriteRenderer>().enabled = true;
                yield return LeanTween.alpha(display, 1.0f, this.fadeTime).setEase(LeanTweenType.easeInOutQuad).GetEnumerator();
            } else {
                // Anything that does not match becomes the new first pick, and the next call
                // compares against it. That includes a scare, a different shoe type, or the same
                // drawer opened again.
                this.RoundPair = drawer.Contents;
                this.lastShoeDrawer = drawer;
                drawer.FoundPair = false;
                Coroutine contentsRunner = this.StartCoroutine(drawer.RunContents());

                yield return new WaitForSeconds(.5f);
                this.patAnimator.SetBool("Happy", true);

                yield return contentsRunner;
            }
        }

        /// <summary>
        /// Called when an empty popup has been made visible,
        /// organizes which drawers are assigned shoes and which empty,
        /// in such a fashion as to be balanced
        /// </summary>
        /// <param name="emptyDrawers">Empty drawers.</param>
        public void AssignDrawers(int emptyDrawers) {
            // Each shoe type not yet paired goes in twice, so a pair can still be found.
            this.assignedContents.Clear();

            if (this.paired.Contains(ShoesContents.FLOPS) == false) {
                this.assignedContents.Add(ShoesContents.FLOPS);
                this.assignedContents.Add(ShoesContents.FLOPS);
            }
            if (this.paired.Contains(ShoesContents.SHOE) == false) {
                this.assignedContents.Add(ShoesContents.SHOE);
                this.assignedContents.Add(ShoesContents.SHOE);
            }
            if (this.paired.Contains(ShoesContents.SNEAKER) == false) {
                this.assignedContents.Add(ShoesContents.SNEAKER);
                this.assignedContents.Add(ShoesContents.SNEAKER);
            }
            // Example: with 12 drawers, emptyDrawers 2 and nothing paired, six shoes are listed
            // and 12 - (1 + 2 + 6) = 3 scares are added. That leaves the last 3 drawers Empty. A
            // count of zero or less adds no scares, and ActualScares offers at most 15.
            this.assignedContents.AddRange(
                ActualScares.Shuffle().Take(
                    this.allDrawers.Length - (1 + emptyDrawers + this.assignedContents.Count)));

            assignedContents.ShuffleList();

            // Drawers past the end of the shuffled list get Empty. If the list is longer than the
            // drawer array, the extra entries are not placed.
            for (int ii = 0; ii < this.allDrawers.Length; ii++) {
                if (this.assignedContents.Count > ii) {
                    this.allDrawers[ii].AssignContents(this.assignedContents[ii]);
                } else {
                    this.allDrawers[ii].AssignContents(ShoesContents.Empty);
                }
            }
        }
    }
}
