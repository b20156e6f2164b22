/*
 * Component on the mickey object that plays the gulp sound and lets callers wait until the shuffle
 * animation reaches the Waiting state. It also forwards card visibility requests to the helper.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace NorlaNia {
    [RequireComponent(typeof(Animator))]
    public class SlickMickeyHimself : MonoBehaviour {

        #region Editor Values
        [SerializeField]
        private SlickMickeyHelper gameHelper;
        [BoxGroup("Sound")]
        [SerializeField]
        private AudioSource audioSource;
        [BoxGroup("Sound")]
        [SerializeField]
        private AudioClip gulpClip;
        #endregion

        #region Cached Values
        private Animator animator;
        private Animator Animator {
            get {
                // Cached on first use. The bool check also fetches the Animator again if the
                // cached one was destroyed.
                if (!this.animator) {
                    return this.animator = this.GetComponent<Animator>();
                } else return this.animator;
            }
        }
        #endregion

        public void CueGulpSFX()
        {
            this.audioSource.PlayOneShot(this.gulpClip);
        }

        public IEnumerator WaitForShuffleComplete() {
            AnimatorStateInfo state;
            do {
                // Yields before the first check, so at least one frame passes. It then polls layer
                // 0 every frame until the current state is named Waiting, and it keeps waiting for
                // as long as that state is not reached.
                yield return null;
                state = this.Animator.GetCurrentAnimatorStateInfo(0);
            } while (state.IsName("Waiting") == false);
        }

        public void ShowUnderCards() {
            this.gameHelper.ActivateAllCards();
        }

        public void HideStartCards() {
            this.gameHelper.HideStartCards();
        }
    }
}
