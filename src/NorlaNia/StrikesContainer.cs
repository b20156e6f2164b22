/*
 * Tracks a row of strike marks, each showing either a live or a dead image. The container kills
 * them one at a time in array order, resets them all to live, and reports when none are live. Its
 * own visibility is switched only through CanvasGroup alpha.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia {
    [RequireComponent(typeof(CanvasGroup))]
    public class StrikeMark : MonoBehaviour {
        [SerializeField] private Image liveImage;
        [SerializeField] private Image deadImage;

        /// <summary>
        /// The live image's active flag is the stored state; the setter always puts the dead image
        /// in the opposite state.
        /// </summary>
        public bool Live {
            get => liveImage.gameObject.activeSelf;
            set {
                liveImage.gameObject.SetActive(value);
                deadImage.gameObject.SetActive(!value);
            }
        }

        public bool Dead {
            get => !Live;
            set => Live = !value;
        }

        private void Awake() {
            Live = true;
        }

        private void Start() {
        }
    }

    [RequireComponent(typeof(CanvasGroup))]
    public class StrikesContainer : MonoBehaviour {
        public static StrikesContainer Instance { get; private set; }
        [SerializeField] private StrikeMark[] marks;
        private CanvasGroup canvasGroup;

        public CanvasGroup CanvasGroup {
            get {
                if (!canvasGroup) {
                    return canvasGroup = GetComponent<CanvasGroup>();
                }

                return canvasGroup;
            }
        }

        /// <summary>
        /// Same result as AllGone; an empty marks array counts as all dead.
        /// </summary>
        public bool AllDead => marks.All(mark => !mark.Live);

        private void Awake() {
            Instance = this;
        }

        public void Hide() {
            CanvasGroup.alpha = 0;
        }

        public void Show() {
            CanvasGroup.alpha = 1;
        }

        public void ResetAll() {
            foreach (var mark in marks) {
                mark.Live = true;
            }
        }

        /// <summary>
        /// Kills only the first live mark in array order, and does nothing once every mark is dead.
        /// </summary>
        public void MarkNextDead() {
            foreach (var mark in marks) {
                if (mark.Live) {
                    mark.Live = false;
                    return;
                }
            }
        }

        public bool AllGone() {
            return !marks.Any(m => m.Live);
        }
    }
}
