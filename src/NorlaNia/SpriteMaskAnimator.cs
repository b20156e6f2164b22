/*
 * Copies the serialized sprite onto the sibling SpriteMask whenever it changes, so an animation
 * keying this field also drives the mask, in the editor as well as in play.
 */
using UnityEngine;

namespace NorlaNia {
    // Sync between sprite and sprite mask animation
    [ExecuteInEditMode]
    [RequireComponent(typeof(SpriteMask))]
    public class SpriteMaskAnimator : MonoBehaviour {
        [SerializeField] protected Sprite m_Sprite;
        private SpriteMask m_spriteMask;
        private Sprite m_lastSprite;

        public Sprite Sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        protected void Awake() {
            m_spriteMask = GetComponent<SpriteMask>();
        }
        /// <summary>
        /// Checking in both Update and LateUpdate picks up a change made before or after the
        /// animator writes the field.
        /// </summary>
        protected void Update() {
            CheckChanged();
        }
        protected void LateUpdate() {
            CheckChanged();
        }
        private bool CheckChanged() {
            if(m_lastSprite != m_Sprite) {
                m_spriteMask.sprite = m_Sprite;
                m_lastSprite = m_Sprite;
                return true;
            }
            return false;
        }
    }
}
