/*
 * Plays a credits character's sounds and lets coroutines wait on its animator's base-layer state.
 * Footfall clips play in a fixed cycle, and the wait methods yield once per frame until the state
 * named Enter is left or CreditsLoop is reached.
 */
using UnityEngine;
using NaughtyAttributes;
using System.Collections;

namespace NorlaNia {
    public class CreditsMandy : MonoBehaviour {
        Animator animator;
        Animator Animator => (animator) ? animator : animator = GetComponent<Animator>();

        [SerializeField, BoxGroup("Sound")]
        AudioSource audioSource;
        [SerializeField, BoxGroup("Sound")]
        AudioClip appearClip;
        [SerializeField, BoxGroup("Sound")]
        AudioClip[] orderedFootfalls;

        int footFallIdx = 0;

        public void StartWalkingOut() {
            audioSource.Play();
        }

        public void DoOrderedFootFall() {
            audioSource.PlayOneShot(orderedFootfalls[footFallIdx]);
            // Wraps to the first clip after the last, e.g. with three clips the order is 0, 1, 2,
            // 0.
            footFallIdx = (footFallIdx + 1) % orderedFootfalls.Length;
        }

        public IEnumerator WaitForEnterFinish() {
            while(Animator.GetCurrentAnimatorStateInfo(0).IsName("Enter")) yield return null;
        }

        public IEnumerator WaitForJumpToCredits() {
            while(!Animator.GetCurrentAnimatorStateInfo(0).IsName("CreditsLoop")) yield return null;
        }
    }
}
