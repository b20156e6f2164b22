/*
 * Shows one digit by enabling a single image from orderedNumerals whose index equals the digit;
 * all start hidden in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia {
    public class WatchNumeral : MonoBehaviour {
        [SerializeField]
        private Image[] orderedNumerals;

        private void Awake() {
            HideAll();
        }

        public void HideAll() {
            foreach (var image in orderedNumerals) {
                image.gameObject.SetActive(false);
            }
        }

        public void ShowNumber(int number) {
            HideAll();
            // number indexes the array directly, so it must be within orderedNumerals' range.
            orderedNumerals[number].gameObject.SetActive(true);
        }
    }
}
