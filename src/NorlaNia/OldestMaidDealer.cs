/*
 * Triggers a dealing animation and waits for it to finish; DropCard forwards to OldestMaidHelper,
 * which shows the next card.
 */
using System.Collections;
using UnityEngine;

namespace NorlaNia
{
    public class OldestMaidDealer : MonoBehaviour
    {
        [SerializeField] private OldestMaidHelper helper = default;

        private Animator animator;

        private Animator Animator => animator ? animator : animator = GetComponent<Animator>();

        public void DropCard() => helper.DropCard();

        public IEnumerator Deal()
        {
            Animator.SetTrigger("Deal");
            // One frame lets the trigger take effect before the loop checks for the "Complete"
            // state.
            yield return null;
            while (!Animator.GetCurrentAnimatorStateInfo(0).IsName("Complete")) yield return null;
        }
    }
}
