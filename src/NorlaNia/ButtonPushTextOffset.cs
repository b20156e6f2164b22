/*
 * Nudges a UI element while a watched button is held. ButtonPressed tracks pointer down and up,
 * and ButtonPushTextOffset reads that flag every LateUpdate. It places its RectTransform either at
 * its Awake position or 5 units right and 5 down from it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace NorlaNia {
    public class ButtonPressed : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
        public bool Pressed { get; private set; }

        public void OnPointerDown(PointerEventData eventData) {
            Pressed = true;
        }

        public void OnPointerUp(PointerEventData eventData) {
            Pressed = false;
        }
    }

    public class ButtonPushTextOffset : MonoBehaviour {
        [SerializeField]
        private ButtonPressed button; 
        private Vector2 startingPosition;
        private RectTransform rectTransform;
        private Vector2 offset = new Vector2(5f, -5f);

        protected void Awake() {
            rectTransform = GetComponent<RectTransform>();
            startingPosition = rectTransform.anchoredPosition;
        }

        /// <summary>
        /// Runs after all Update calls, so the position reflects the pressed state set earlier in
        /// the same frame.
        /// </summary>
        protected void LateUpdate() {
            if (button != null) {
                rectTransform.anchoredPosition = startingPosition + (button.Pressed ? offset : Vector2.zero);
            }
        }
    }
}
