/*
 * Drives one animated drawer that opens to reveal a shoe, a scare or nothing. Callers set the
 * contents with AssignContents, then either start RunContents themselves or use ShowNothing,
 * ShowScare or ShowShoe. In play mode those three start the matching Run* coroutine only when none
 * is recorded in runningCoroutine. Each Run* coroutine clears closeSignaled and fires the drawer's
 * Open trigger, plus the chosen child's Open trigger for a shoe or scare. It then waits in
 * WaitForClose until SignalTimeToClose is called or 2.2 seconds pass. Outside play mode the same
 * entry points set the closed or opened sprites directly, so the look can be previewed in the
 * editor.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace NorlaNia {
    /// <summary>
    /// Component on the animated drawer GO, managing the appearance and content
    /// </summary>
    public class ShoesDrawerBehaviour : MonoBehaviour {

        /// <summary>
        /// A pair of sprites for edit-mode previews: first gives the closed look, applied by
        /// SetClosed, and last gives the opened look, applied by the Show methods.
        /// </summary>
        [System.Serializable]
        public class FirstLastSprites {
            public Sprite first;
            public Sprite last;
        }

        /// <summary>
        /// Receives the FoundScare trigger from SignalReaction, on the same call in which
        /// playerAnimator receives Scare.
        /// </summary>
        [SerializeField]
        private Animator patAnimator;

        [SerializeField]
        private Animator playerAnimator;

        [SerializeField]
        private Sprite clearSprite;

        /// <summary>
        /// Swapped together with spriteMaskAnimator's sprite, so the drawer body and its mask
        /// always show the same open or closed frame.
        /// </summary>
        [SerializeField]
        private SpriteRenderer spriteRenderer;

        [SerializeField]
        private SpriteMaskAnimator spriteMaskAnimator;

        [SerializeField]
        private FirstLastSprites rootSprites;

        [SerializeField]
        private FirstLastSprites maskSprites;

        // generated at runtime
        private ShoesScareRoot scareRoot;

        // generated at runtime
        private ShoesShoeRoot shoeRoot;

        // prevents re-entrancy into slide actions
        private Coroutine runningCoroutine = null;

        // generated at runtime
        private Animator animator;
        // generated at runtime
        private Transform scareTransform;
        // generated at runtime
        private Animator scareAnimator;
        // generated at runtime
        private Transform shoeTransform;
        // generated at runtime
        private Animator shoeAnimator;

        // the shoe or scare to be revealed
        private ShoesContents contents;

        // knocks the drawer closed
        private bool closeSignaled = false;

        // current index in order of scares being cycled through
        private int currentScareIndex = -1;


        // Reference to all drawer instances
        private static List<ShoesDrawerBehaviour> AllDrawers = new List<ShoesDrawerBehaviour>();

        // order in which scares will be shown
        private static readonly string[] ScareOrder = new string[] {
            "Blood",
            "Bugs",
            "Candle",
            "Cheshire",
            "DarkVortex",
            "Doll",
            "Eyeball",
            "GameBoy",
            "GhostHands",
            "GrossStuff",
            "Mirror",
            "OldHand",
            "OuijaGhost",
            "Skull",
            "Stairs",
        };

        /// <summary>
        /// Any scare content
        /// </summary>
        private ShoesScareRoot ScareRoot {
            // Looks the scare root up once, on this object or its children, and caches it. Unity's
            // bool check on the cached object also repeats the lookup if that object was
            // destroyed.
            get {
                if (!this.scareRoot) {
                    return this.scareRoot = this.GetComponentInChildren<ShoesScareRoot>();
                } else return this.scareRoot;
            }
        }

        /// <summary>
        /// Any shoe content
        /// </summary>
        private ShoesShoeRoot ShoeRoot {
            // Same lazy lookup as ScareRoot, for the shoe root.
            get {
                if (!this.shoeRoot) {
                    return this.shoeRoot = this.GetComponentInChildren<ShoesShoeRoot>();
                } else return this.shoeRoot;
            }
        }

        /// <summary>
        /// True if a coroutine is currently running
        /// </summary>
        public bool Executing {
            get {
                // Only the Show* entry points set runningCoroutine, so a Run* coroutine started
                // elsewhere, such as through RunContents, leaves this false.
                return this.runningCoroutine != null;
            }
        }

        /// <summary>
        /// True if any drawer is currently running
        /// </summary>
        /// <value><c>true</c> if any executing; otherwise, <c>false</c>.</value>
        public bool AnyExecuting {
            get {
                // AllDrawers is static and kept by OnEnable and OnDisable, so this checks every
                // enabled drawer, and disabled drawers never count.
                return AllDrawers.Any(drawer => drawer.Executing);
            }
        }

        /// <summary>
        /// The current contents
        /// </summary>
        public ShoesContents Contents {
            get {
                return this.contents;
            }
        }

        /// <summary>
        /// True if currently empty
        /// </summary>
        public bool IsEmpty {
            get {
                // UNASSIGNED and Empty both count as empty, so a drawer that was never assigned
                // reads the same as one given Empty.
                return this.contents == ShoesContents.UNASSIGNED ||
                    this.contents == ShoesContents.Empty;
            }
        }

        /// <summary>
        /// True if currently showing a shoe
        /// </summary>
        public bool IsShoe {
            get {
                // Only the three shoe values return true. They share no value with the list in
                // IsScare, so Empty and UNASSIGNED are false in both.
                switch (this.contents) {
                    case ShoesContents.FLOPS:
                    case ShoesContents.SHOE:
                    case ShoesContents.SNEAKER:
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// True if currently showing a scare
        /// </summary>
        public bool IsScare {
            get {
                switch (this.contents) {
                    case ShoesContents.Blood:
                    case ShoesContents.Bugs:
                    case ShoesContents.Candle:
                    case ShoesContents.Cheshire:
                    case ShoesContents.DarkVortex:
                    case ShoesContents.Doll:
                    case ShoesContents.Eyeball:
                    case ShoesContents.GameBoy:
                    case ShoesContents.GhostHands:
                    case ShoesContents.GrossStuff:
                    case ShoesContents.Mirror:
                    case ShoesContents.OldHand:
                    case ShoesContents.OuijaGhost:
                    case ShoesContents.Skull:
                    case ShoesContents.Stairs:
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Whether this drawer contains a pair
        /// </summary>
        public bool FoundPair {
            get;
            set;
        }

        /// <summary>
        /// Sets the shoe or scare to be revealed
        /// </summary>
        /// <param name="newContents">New contents.</param>
        public void AssignContents(ShoesContents newContents) {
            this.contents = newContents;
        }

        /// <summary>
        /// executes actions corresponding to contents 
        /// </summary>
        public IEnumerator RunContents() {
            // Returns an unstarted enumerator that the caller must start, and this path does not
            // set runningCoroutine. Any value that is neither a shoe nor a scare, UNASSIGNED and
            // Empty included, plays the empty opening.
            if (this.IsShoe) {
                return this.RunShowShoe(this.contents);
            }
            else if (this.IsScare) {
                return this.RunShowScare(this.contents);
            }
            else {
                return this.RunShowNothing();
            }
        }

        protected void Awake() {
            this.animator = this.GetComponent<Animator>();
        }

        private void OnEnable() {
            // Registering here and removing in OnDisable keeps the shared AllDrawers list limited
            // to enabled drawers.
            AllDrawers.Add(this);
        }

        private void OnDisable() {
            AllDrawers.Remove(this);
        }

        [Button("Close")]
        public void SetClosed() {
            // In play mode this only raises the close signal, and only while a Show* coroutine is
            // running and no signal is pending. In edit mode it resets both sprites to the closed
            // look and hides all content.
            if (Application.isPlaying) {
                if (this.runningCoroutine != null && closeSignaled == false) {
                    this.SignalTimeToClose();
                }
            } else {
                this.spriteRenderer.sprite = this.rootSprites.first;
                this.spriteMaskAnimator.Sprite = this.maskSprites.first;
                this.ScareRoot.HideAll();
                this.ShoeRoot.HideAll();

            }
        }

        protected void OnMouseUp() {
        }

        /// <summary>
        /// opens and closes the drawer showing whatever, then returning to 
        /// closed view
        /// </summary>
        public Coroutine ShowNothing() {
            // A call made while a coroutine is recorded starts nothing and returns null.
            if (Application.isPlaying) {
                if (this.runningCoroutine != null) {
                    return null;
                } else {
                    this.runningCoroutine = this.StartCoroutine(this.RunShowNothing());
                    return this.runningCoroutine;
                }
            }

            // Edit-mode preview: hides both roots and shows the opened sprites with nothing
            // inside.
            this.ScareRoot.HideAll();
            this.ShoeRoot.HideAll();

            this.spriteRenderer.sprite = this.rootSprites.last;
            this.spriteMaskAnimator.Sprite = this.maskSprites.last;

            return null;
        }

        public Coroutine ShowScare(string scareName) {

            if (Application.isPlaying) {
                if (this.runningCoroutine != null) {
                    return null;
                } else {
                    this.runningCoroutine = this.StartCoroutine(this.RunShowScare(scareName));
                    return this.runningCoroutine;
                }
            }

            // Hiding both roots first leaves the named scare as the only visible item in the
            // opened preview.
            this.ScareRoot.HideAll();
            this.ShoeRoot.HideAll();

            this.spriteRenderer.sprite = this.rootSprites.last;
            this.spriteMaskAnimator.Sprite = this.maskSprites.last;

            this.ScareRoot.Show(scareName);
            return null;
        }

        public Coroutine ShowShoe(string shoeName) {

            if (Application.isPlaying) {
                if (this.runningCoroutine != null) {
                    return null;
                } else {
                    this.runningCoroutine = this.StartCoroutine(this.RunShowShoe(shoeName));
                    return this.runningCoroutine;
                }
            }

            // Same edit-mode preview as ShowScare, with the named shoe shown instead.
            this.ScareRoot.HideAll();
            this.ShoeRoot.HideAll();

            this.spriteRenderer.sprite = this.rootSprites.last;
            this.spriteMaskAnimator.Sprite = this.maskSprites.last;

            this.ShoeRoot.Show(shoeName);
            return null;
        }

        /// <summary>
        /// Each inspector button calls a Show method with a fixed name. In edit mode that gives a
        /// preview, and in play mode it runs the full animation.
        /// </summary>
        [Button("Show Empty")]
        public void TestShowNothing() {
            this.ShowNothing();
        }

        [Button("Show Blood")]
        public void ShowBlood() {
            this.ShowScare("Blood");
        }

        [Button("Show Bugs")]
        public void ShowBugs() {
            this.ShowScare("Bugs");
        }

        [Button("Show Candle")]
        public void ShowCandle() {
            this.ShowScare("Candle");
        }

        [Button("Show Cheshire")]
        public void ShowCheshire() {
            this.ShowScare("Cheshire");
        }

        [Button("Show DarkVortex")]
        public void ShowDarkVortex() {
            this.ShowScare("DarkVortex");
        }

        [Button("Show Doll")]
        public void ShowDoll() {
            this.ShowScare("Doll");
        }

        [Button("Show Eyeball")]
        public void ShowEyeball() {
            this.ShowScare("Eyeball");
        }

        [Button("Show GameBoy")]
        public void ShowGameBoy() {
            this.ShowScare("GameBoy");
        }

        [Button("Show GhostHands")]
        public void ShowGhostHands() {
            this.ShowScare("GhostHands");
        }
        [Button("Show GrossStuff")]
        public void ShowGrossStuff() {
            this.ShowScare("GrossStuff");
        }

        [Button("Show Mirror")]
        public void ShowMirror() {
            this.ShowScare("Mirror");
        }

        [Button("Show OldHand")]
        public void ShowOldHand() {
            this.ShowScare("OldHand");
        }

        [Button("Show OuijaGhost")]
        public void ShowOuijaGhost() {
            this.ShowScare("OuijaGhost");
        }

        [Button("Show Skull")]
        public void ShowSkull() {
            this.ShowScare("Skull");
        }

        [Button("Show Stairs")]
        public void ShowStairs() {
            this.ShowScare("Stairs");
        }

        [Button("Show FLOPS")]
        public void ShowFLOP() {
            this.ShowShoe("FLOPS");
        }

        [Button("Show SHOE")]
        public void ShowSHOE() {
            this.ShowShoe("SHOE");
        }

        [Button("Show SNEAKER")]
        public void ShowSNEAKER() {
            this.ShowShoe("SNEAKER");
        }

        /// <summary>
        /// called from shoe or scare animation, signals that the product has been 
        /// observed
        /// </summary>
        public void SignalReaction() {
            // Both triggers fire in the same call, so the player and pat animators react on the
            // same frame.
            this.playerAnimator.SetTrigger("Scare");
            this.patAnimator.SetTrigger("FoundScare");
        }

        /// <summary>
        /// called from shoe or scare animation, signals that the product
        /// is ready to be retreated into the drawer
        /// </summary>
        public void SignalTimeToClose() {
            // WaitForClose reads this flag and ends before its 2.2 second limit once it is set.
            // Each Run* method clears it again at its start.
            this.closeSignaled = true;
        }

        private IEnumerator WaitForClose() {
            // Example: started at Time.time 10.0, the loop yields every frame until 12.2, unless
            // closeSignaled turns true earlier, for instance at 10.8.
            float end = Time.time + 2.2f;
            while (!this.closeSignaled && Time.time < end) {
                yield return null;
            }
        }

        public IEnumerator RunShowNothing() {
            Debug.Log("RunShowNothing");
            // When started through ShowNothing the field is still null at this point, because
            // StartCoroutine runs the coroutine up to its first yield before its result is
            // assigned.
            if (this.runningCoroutine != null) {
                yield break;
            }

            // Cleared before opening, so a signal left over from the previous run cannot end this
            // wait at once.
            this.closeSignaled = false;

            this.animator.SetTrigger("Open");

            // Holds 2.2 s, or less once SignalTimeToClose is called, matching the other Run*
            // methods. Clearing the field afterwards lets the next reveal start.
            yield return this.WaitForClose();
            this.runningCoroutine = null;

            yield break;
        }

        public IEnumerator RunShowScare(ShoesContents contents) {
            // ToString gives the enum member name, which is used as the child name, so each scare
            // value's name must match a scare child exactly.
            return this.RunShowScare(contents.ToString());
        }

        public IEnumerator RunShowScare(string scareName) {
            Debug.Log("RunShowScare " + scareName);
            if (this.runningCoroutine != null) {
                yield break;
            }

            this.closeSignaled = false;

            // Transform.Find with no slash searches only direct children, so scareName must name
            // an immediate child of the scare root that has an Animator.
            this.scareTransform = this.ScareRoot.transform.Find(scareName);
            this.scareAnimator = this.scareTransform.GetComponent<Animator>();

            this.animator.SetTrigger("Open");

            this.scareAnimator.SetTrigger("Open");
            // The sound is optional: a scare child without an AudioSource only animates.
            AudioSource source = this.scareTransform.GetComponent<AudioSource>();
            if (source) {
                source.Play();
            }

            yield return this.WaitForClose();
            this.runningCoroutine = null;

            yield break;
        }

        public IEnumerator RunShowShoe(ShoesContents contents) {
            // As with scares, the shoe value's name must match a shoe child's name.
            return this.RunShowShoe(contents.ToString());
        }

        public IEnumerator RunShowShoe(string shoeName) {
            Debug.Log("RunShowShoe " + shoeName);
            if (this.runningCoroutine != null) {
                yield break;
            }

            this.closeSignaled = false;

            this.shoeTransform = this.ShoeRoot.transform.Find(shoeName);
            this.shoeAnimator = this.shoeTransform.GetComponent<Animator>();

            this.animator.SetTrigger("Open");

            // Set before the Open trigger, so the shoe animator already has the pair state when it
            // takes its Open transition.
            this.shoeAnimator.SetBool("Paired", this.FoundPair);
            this.shoeAnimator.SetTrigger("Open");
            AudioSource source = this.shoeTransform.GetComponent<AudioSource>();
            if (source) {
                source.Play();
            }

            yield return this.WaitForClose();
            this.runningCoroutine = null;

            yield break;
        }
    }
}
