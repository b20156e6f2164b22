/*
 * Plays a close, hold and open curtain sequence on an animator through its Showing bool.
 * CurtainsDown is true only during the hold. Running is true from the start until the animator is
 * back in Wait, and RunSequenceAsync does nothing while it is set.
 */
using System.Collections;
using NaughtyAttributes;
using ZalnoFen;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia {
    public class SimpleCurtains : MonoBehaviour {
        [SerializeField] private Animator animator;
        [SerializeField] private Image image;
        public bool CurtainsDown { get; private set; }
        public bool Running { get; private set; }

        private float timer;


        [BoxGroup("Sounds"), SerializeField] private AudioSource audioSource;
        [BoxGroup("Sounds"), SerializeField] private AudioClip curtainCloseSFX;
        [BoxGroup("Sounds"), SerializeField] private AudioClip curtainOpenFX;



        public bool IsRunning() {
            return Running;
        }

        public bool CurtainsAreDown() {
            return CurtainsDown;
        }

        public void CueCurtainCloseSFX() {
            audioSource.PlayOneShot(curtainCloseSFX);
        }

        public void CueCurtainOpenSFX() {
            audioSource.PlayOneShot(curtainOpenFX);
        }


        public void RunSequence() {
            StartCoroutine(RunSequenceAsync());
        }

        public void RunSequence(float holdTime) {
            StartCoroutine(RunSequenceAsync(holdTime));
        }

        /// <summary>
        /// Uses a default hold time of one second.
        /// </summary>
        public IEnumerator RunSequenceAsync() {
            return RunSequenceAsync(1.0f);
        }

        public IEnumerator RunSequenceAsync(float holdTime) {
            if (Running) {
                yield break;
            }

            Running = true;
            CurtainsDown = false;

            animator.SetBool("Showing", true);
            // Waits a fixed time after setting Showing before reporting the curtains as down.
            yield return new WaitForSeconds(1.817f);



            CurtainsDown = true;

            yield return null;

            // The hold is measured in accumulated deltaTime. A holdTime of 1 at 60 fps lasts
            // roughly 60 frames.
            timer = 0;


            int frameCount = 0;
            while (timer < holdTime) {
                frameCount++;
                timer += Time.deltaTime;
                yield return null;
            }

            // Clears CurtainsDown as opening starts; Running stays true until Wait is reached.
            animator.SetBool("Showing", false);
            CurtainsDown = false;

            while (!animator.GetCurrentAnimatorStateInfo(0).IsName("Wait")) {
                yield return null;
            }

            Running = false;
        }
    }
}
