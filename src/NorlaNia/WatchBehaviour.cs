/*
 * Shows and hides a four-digit watch face through the animator's Visible bool, filling the digits
 * from the data store's time just before it shows. Animating blocks overlapping show and dismiss
 * calls until the animator reaches Hold or Wait. Hidden and Visible depend only on whether the
 * animator is in Wait. Each show also unlocks the CheckWatch achievement.
 */
using System.Collections;
using NaughtyAttributes;
using ZalnoFen;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia {
    public class WatchBehaviour : MonoBehaviour {
        [SerializeField]
        private NorlaNiaDataStore dataStore;

        [SerializeField]
        private WatchNumeral hourHigh;

        [SerializeField]
        private WatchNumeral hourLow;

        [SerializeField]
        private WatchNumeral minuteHigh;

        [SerializeField]
        private WatchNumeral minuteLow;

        private Animator animator;

        private Animator Animator => animator ? animator : animator = GetComponent<Animator>();


        public bool Hidden => Animator.GetCurrentAnimatorStateInfo(0).IsName("Wait");

        public bool Visible => !Hidden;

        public bool Animating { get; private set; }

        [Button]
        public void Show() {
            if (!Animating && !Visible) {
                StartCoroutine(ShowAsync());
            }
        }

        /// <summary>
        /// The checks are repeated here because callers may yield this directly without going
        /// through Show.
        /// </summary>
        public IEnumerator ShowAsync() {
            if (!Animating && !Visible) {
                NorlaNiaStateMachine.Instance.UnlockAchievement("CheckWatch");
                Animating = true;

                SyncTime();

                Animator.SetBool("Visible", true);
                // Animating stays true until the Hold state is reached, so a Dismiss during the
                // opening is ignored.
                while (!Animator.GetCurrentAnimatorStateInfo(0).IsName("Hold")) {
                    yield return null;
                }

                Animating = false;
            }
        }

        [Button]
        public void Dismiss() {
            if (!Animating && Visible) {
                StartCoroutine(DismissAsync());
            }
        }

        public IEnumerator DismissAsync() {
            if (!Animating && Visible) {
                Animating = true;

                Animator.SetBool("Visible", false);
                while (!Animator.GetCurrentAnimatorStateInfo(0).IsName("Wait")) {
                    yield return null;
                }

                Animating = false;
            }
        }

        /// <summary>
        /// The hour tens digit is hidden when it is zero. For example, 9:05 shows blank, 9, 0, 5,
        /// and 11:42 shows 1, 1, 4, 2.
        /// </summary>
        private void SyncTime() {
            var time = dataStore.Time;

            var h = time.TwelveHour / 10;
            if (h > 0) {
                hourHigh.ShowNumber(h);
            }
            else {
                hourHigh.HideAll();
            }

            hourLow.ShowNumber(time.TwelveHour % 10);

            minuteHigh.ShowNumber(time.minutes / 10);
            minuteLow.ShowNumber(time.minutes % 10);
        }
    }
}
