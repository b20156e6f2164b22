/*
 * Drives a map overlay through an Animator whose "shown" bool and "Hidden" and "Shown" states gate
 * Show and Hide. Show sets the ninth-street piece from the data store and lights only the
 * indicators that belong to the current scene. Hovering lights one indicator alone, and clicking
 * one travels to its target scene unless it is the current location. While shown, LateUpdate keeps
 * the ninth-street indicator root in step with the data store. Instance is set in OnEnable and
 * cleared in OnDisable only if it still points here.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia
{
    public class MapBehaviour : MonoBehaviour
    {
        private const string ShownVarName = "shown";
        public static MapBehaviour Instance { get; private set; }

        [SerializeField]
        private NorlaNiaDataStore dataStore;
        [SerializeField]
        private Image hands;
        [SerializeField]
        private Image mapImage;
        [SerializeField]
        private Image ninthStreetPiece;
        [SerializeField]
        private GameObject ninthStreetIndicatorRoot;
        [SerializeField]
        private MapLocationIndicator[] indicators;

        private Animator animator;
        private Animator Animator
        {
            get
            {
                if (!animator)
                    return animator = GetComponent<Animator>();
                return animator;
            }
        }

        public bool Shown
        {
            // Reads the animator parameter, not the state, so Shown becomes true as soon as it is
            // set, while the show animation is still playing.
            get => Animator.GetBool(ShownVarName);
            private set
            {
                if (Shown != value)
                    Animator.SetBool(ShownVarName, value);
            }
        }

        /// <summary>
        /// Sets the Unlock trigger, waits for the animator to leave Hidden, then waits for it to
        /// return. If the animator is not in Hidden at the start, the first loop ends at once and
        /// only the return to Hidden is awaited.
        /// </summary>
        public IEnumerator DoNinthUnlock()
        {
            this.dataStore.UnlockNinthStreet();
            ninthStreetPiece.enabled = true;
            ninthStreetIndicatorRoot.SetActive(true);
            Animator.SetTrigger("Unlock");
            while (Animator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
            {
                yield return null;
            }

            while (!Animator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
            {
                yield return null;
            }

            this.dataStore.UnlockNinthStreet();
        }

        public void Show()
        {
            // Ignored unless the animator is in Hidden, so a Show during a transition or while
            // already shown does nothing.
            if (!AnimatorInState("Hidden"))
                return;

            var showNinth = this.dataStore.DidUnlockNinthStreet();
            ninthStreetPiece.enabled = showNinth;
            
            foreach (var indicator in indicators)
            {
                if (indicator.IsLocationScene)
                {
                    indicator.Show();
                }
                else
                {
                    indicator.Hide();
                }
            }

            Shown = true;
            ninthStreetIndicatorRoot.SetActive(showNinth);
        }

        protected void LateUpdate()
        {
            if (Shown)
            {
                ninthStreetIndicatorRoot.SetActive(dataStore.DidUnlockNinthStreet());
            }
        }
    
        public void Hide()
        {
            // Acts only from the Shown state. A Hide issued during the show animation is dropped.
            if (AnimatorInState("Shown"))
                Shown = false;
        }

        public void Hover(MapLocationIndicator indicator)
        {
            foreach (var it in indicators)
            {
                it.Hide();
            }
        
            // Every indicator is hidden first, so only the hovered one stays lit, including the
            // current location's indicator.
            indicator.Show();
        }

        public void Click(MapLocationIndicator indicator)
        {
            // Travel needs a target scene name and an indicator that is not the player's current
            // location.
            if (!string.IsNullOrEmpty(indicator.TargetSceneName) && !indicator.IsLocationScene)
                NorlaNiaStateMachine.Instance.DoLongTravelScene(indicator.TargetSceneName, true);
        }

        protected void Awake()
        {
        
        }

        protected void OnEnable()
        {
            Instance = this;
        }

        protected void OnDisable()
        {
            // Only clears Instance if it is still this map, so a map enabled later is not unset.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private bool AnimatorInState(string stateName)
        {
            return Animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
        }
    }
}
