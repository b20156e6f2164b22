/*
 * Controller for the card game. It switches the three cards on and off and forwards hover state to
 * two bools on the mickey animator. It runs a named Fungus flowchart block when a card is clicked
 * and chooses the scene to return to. Hover and click zones call into it, and SlickMickeyHimself
 * calls ActivateAllCards and HideStartCards.
 */
using UnityEngine;

namespace NorlaNia {
    public class SlickMickeyHelper : MonoBehaviour {


        [SerializeField]
        private Fungus.Flowchart flowchart;

        [SerializeField]
        private SlickMickeyCard leftCard;
        [SerializeField]
        private SlickMickeyCard rightCard;
        [SerializeField]
        private SlickMickeyCard queenCard;

        [SerializeField]
        private GameObject startCards;

        [SerializeField]
        private SlickMickeyHimself mickey;

        private Animator mickeyAnimator;

        private void Awake() {
            // Fetched once here, so the mickey object must already have an Animator when this
            // component wakes.
            this.mickeyAnimator = this.mickey.GetComponent<Animator>();
        }

        public void ActivateAllCards() {
            this.leftCard.gameObject.SetActive(true);
            this.rightCard.gameObject.SetActive(true);
            this.queenCard.gameObject.SetActive(true);
        }

        public void DeactivateAllCards() {
            this.leftCard.gameObject.SetActive(false);
            this.rightCard.gameObject.SetActive(false);
            this.queenCard.gameObject.SetActive(false);
        }

        /// <summary>
        /// Colliders are switched separately from activation: ActivateAllCards makes the cards
        /// visible, and these calls decide whether they respond.
        /// </summary>
        public void EnableAllColliders()
        {
            this.leftCard.EnableCollider();
            this.rightCard.EnableCollider();
            this.queenCard.EnableCollider();
        }

        public void DisableAllColliders()
        {
            this.leftCard.DisableCollider();
            this.rightCard.DisableCollider();
            this.queenCard.DisableCollider();
        }

        public void HideStartCards() {
            this.startCards.gameObject.SetActive(false);
        }

        public void HoveringNotQueen(bool state) {
            this.mickeyAnimator.SetBool("HoveringNotQueen", state);
        }

        public void HoveringQueen(bool state) {
            this.mickeyAnimator.SetBool("HoveringQueen", state);
        }

        public void CardClicked(SlickMickeyCard card, string flowchartBlockName) {
            Debug.LogFormat("CardClicked({0},{1})", card.name, flowchartBlockName);
            // Runs the flowchart block with the name that the clicked zone holds in its serialized
            // field.
            this.flowchart.ExecuteBlock(flowchartBlockName);
        }

        public void SelectReturnScene() {
            // Goes back to LocationIntro only when that was the previous scene; any other origin
            // leads to LocationRestaurantExt.
            if (NorlaNiaStateMachine.Instance.LoadingState.PreviousSceneName == "LocationIntro") {
                NorlaNiaGameScene.Instance.DoSoftSceneChange("LocationIntro", false);
            } else {
                NorlaNiaGameScene.Instance.DoSoftSceneChange("LocationRestaurantExt", false);
            }
        }
    }
}
