/*
 * Drives one ingredient dispenser. Static helpers convert ingredient enums to and from the display
 * names that SodaKidHelper compares against flowchart strings. Dispense checks a "Dispensing" bool
 * kept in the PlayMaker FSM on the same object, sets it, and starts a coroutine. The coroutine
 * tweens the arm to the drop target, fires the Dispense trigger and sounds, waits for the
 * animator's Dispensing state to begin and end, then clears the flag. Component references are
 * looked up on first use and cached.
 */
using ZalnoFen;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorlaNia
{
    /// <summary>
    /// This attribute makes Unity add a PlayMakerFSM and an Animator, so those lookups find a
    /// component. AudioSource is not covered by it.
    /// </summary>
    [RequireComponent(typeof(PlayMakerFSM), typeof(Animator))]
    public class SodaKidIngredient : MonoBehaviour
    {
        #region Serialized Fields

        [SerializeField]
        private IngredientName ingredient;

        [SerializeField]
        private Transform dropTarget;

        [SerializeField]
        private Transform arm;

        [SerializeField]
        private AudioClip clickSound;

        [SerializeField]
        private AudioClip dispenseSound;

        #endregion

        #region Animator States

        private static readonly int disabledHash = Animator.StringToHash("Disabled");
        private static readonly int dispensingHash = Animator.StringToHash("Dispensing");
        private int currentShortHash;

        #endregion

        private AnimationClip currentClip;
        private AudioSource audioSource;
        /// <summary>
        /// Holds the last value read from or written to the FSM's Dispensing bool.
        /// </summary>
        private bool isDispensingShadow;
        private Animator animator;
        private PlayMakerFSM playMakerFSM;

        #region Serialized Fields

        [Serializable]
        public enum IngredientName
        {
            NONE,
            DentistsIRA,
            SickLemon,
            FruitOne,
            ColdCola,
            DrSoda,
            BugCreme,
        }

        /// <summary>
        /// These strings must match IngredientForHumanName and the flowchart flavor texts, because
        /// SodaKidHelper compares cup contents against BadFlavor and FaveFlavor by these names.
        /// </summary>
        public static string IngredientHumanName(IngredientName ingredient)
        {
            switch (ingredient)
            {
                case IngredientName.BugCreme:
                    return "Bug Creme";
                case IngredientName.ColdCola:
                    return "Cold Cola";
                case IngredientName.DentistsIRA:
                    return "Dentist's IRA";
                case IngredientName.DrSoda:
                    return "Dr. Soda";
                case IngredientName.FruitOne:
                    return "the Fruit 1";
                case IngredientName.SickLemon:
                    return "Sick Lemon";
                default:
                    return ingredient.ToString();
            }
        }

        /// <summary>
        /// Any unknown or null name returns NONE.
        /// </summary>
        public static IngredientName IngredientForHumanName(string humanName)
        {
            switch (humanName)
            {
                case "Bug Creme":
                    return IngredientName.BugCreme;
                case "Cold Cola":
                    return IngredientName.ColdCola;
                case "Dentist's IRA":
                    return IngredientName.DentistsIRA;
                case "Dr. Soda":
                    return IngredientName.DrSoda;
                case "the Fruit 1":
                    return IngredientName.FruitOne;
                case "Sick Lemon":
                    return IngredientName.SickLemon;
                default:
                    return IngredientName.NONE;
            }
        }

        #endregion

        #region Component Accessors

        private AudioSource AudioSource
        {
            get
            {
                // Unity's overloaded truth test treats a missing or destroyed reference as false,
                // which triggers a fresh GetComponent that is then stored in the field.
                return audioSource ? audioSource : audioSource = GetComponent<AudioSource>();
            }
        }

        private Animator Animator
        {
            get
            {
                return animator ? animator : animator = GetComponent<Animator>();
            }
        }

        private PlayMakerFSM PlayMakerFSM
        {
            get
            {
                return playMakerFSM ? playMakerFSM : playMakerFSM = GetComponent<PlayMakerFSM>();
            }
        }

        #endregion

        #region Public Accessors

        public Transform DropTarget { get { return dropTarget; } }
        public Vector3 DropTargetWorldPos { get { return DropTarget.position; } }
        public IngredientName Ingredient { get { return ingredient; } }

        #endregion

        #region State Management / PlayMaker Vars

        public bool IsDispensing
        {
            get
            {
                // this is basically a hack, simply because the fsm isn't available
                // in awake and we don't really need to check this very often
                return isDispensingShadow = PlayMakerFSM.FsmVariables.FindFsmBool("Dispensing").Value;
            }
            private set
            {
                // Writes the same value to both the FSM variable and the shadow field.
                PlayMakerFSM.FsmVariables.FindFsmBool("Dispensing").Value = isDispensingShadow = value;
            }
        }

        #endregion

        #region Update

        protected void Update()
        {
        }

        #endregion

        public void StartDispensing()
        {
            Dispense();
        }

        #region Dispensing / Animation

        public void Dispense()
        {
            // Guards against re-entry: a call made while dispensing returns without starting a
            // second coroutine.
            if (IsDispensing)
            {
                return;
            }

            // The flag is set before the coroutine starts, so another call in the same frame
            // already sees true.
            IsDispensing = true;
            StartCoroutine(StartAndWait());
        }

        public IEnumerator StartAndWait()
        {
            // i guess i can wrap it like this for now for internal usage?
            return DispenseAsync();
        }

        public IEnumerator DispenseAsync()
        {
            // The flag is set here as well because DispenseAsync is public and can be started
            // without going through Dispense.
            IsDispensing = true;

            AudioSource.PlayOneShot(clickSound);

            // Yielding the tween's enumerator makes the coroutine wait out the 0.33 second move.
            // The Vector2 cast sets the target's z to 0.
            yield return LeanTween.move(arm.gameObject, (Vector2)DropTargetWorldPos, 0.33f).setEase(LeanTweenType.easeInOutQuad).setUseTwelveFps(true).GetEnumerator(); // coroutine

            Animator.SetTrigger("Dispense");

            AudioSource.PlayOneShot(dispenseSound);

            // play from halfway because it feels more responsive
            if (AudioSource.clip != null)
            {
                // This starts the AudioSource's own clip from the 0.7 second mark, separately from
                // the one-shot played above.
                AudioSource.time = 0.7f;
                AudioSource.Play();
            }

            // Waits for the trigger to move layer 0 into the Dispensing state.
            while (!Animator.GetCurrentAnimatorStateInfo(0).IsName("Dispensing"))
            {
                yield return null;
            }

            // play for the length of the animation (once it has started)

            while (Animator.GetCurrentAnimatorStateInfo(0).IsName("Dispensing"))
            {
                // The flag is cleared only after the state is left, so Dispense ignores calls
                // until the animation has finished.
                yield return null;
            }

            IsDispensing = false;
        }

        #endregion
    }
}
