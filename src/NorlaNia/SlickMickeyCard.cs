/*
 * Holds one card's click and hover colliders and its two sound cues. EnableCollider and
 * DisableCollider turn the card's interaction on and off. The hover collider is optional, and when
 * present its SlickMickeyHoverZone is switched along with it.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace NorlaNia
{
    public class SlickMickeyCard : MonoBehaviour
    {
        /// <summary>
        /// Keeps values that were saved under the field name collider.
        /// </summary>
        [FormerlySerializedAs("collider")]
        [SerializeField]
        private Collider2D clickCollider;

        [SerializeField]
        private Collider2D hoverCollider;

        [BoxGroup("Sound")]
        [SerializeField]
        private AudioSource audioSource;
        [BoxGroup("Sound")]
        [SerializeField]
        private AudioClip burnClip;
        [BoxGroup("Sound")]
        [SerializeField]
        private AudioClip flipClip;

        public void CueBurnSFX()
        {
            this.audioSource.PlayOneShot(this.burnClip);
        }

        public void CueFlipSFX()
        {
            this.audioSource.PlayOneShot(this.flipClip);
        }

        public void EnableCollider()
        {
            // The GameObject is activated as well, so this works even if the object was
            // deactivated. DisableCollider only turns the components off.
            this.clickCollider.gameObject.SetActive(true);
            this.clickCollider.enabled = true;
            if (this.hoverCollider)
            {
                this.hoverCollider.gameObject.SetActive(true);
                this.hoverCollider.enabled = true;
                // The hover collider's object must carry a SlickMickeyHoverZone. Disabling that
                // zone later also clears the hover bool through its OnDisable.
                this.hoverCollider.GetComponent<SlickMickeyHoverZone>().enabled = true;
            }
        }

        public void DisableCollider()
        {
            this.clickCollider.enabled = false;
            if (this.hoverCollider)
            {
                this.hoverCollider.enabled = false;
                this.hoverCollider.GetComponent<SlickMickeyHoverZone>().enabled = false;
            }
        }
    }
}
