/*
 * Shows the on sprite while the master's brightness is full and the off sprite otherwise. The
 * check runs in LateUpdate, after that frame's Update calls.
 */
using UnityEngine;

namespace NorlaNia.BabyMon
{
    public class BabyMonitorLightIndicator : MonoBehaviour
    {
        [SerializeField]
        private BabyMonMC babyMonMc;

        [SerializeField]
        private SpriteRenderer spriteRenderer;

        [SerializeField]
        private Sprite offSprite;

        [SerializeField]
        private Sprite onSprite;

        protected void LateUpdate()
        {
            this.spriteRenderer.sprite = babyMonMc.Brightness >= 1 ? onSprite : offSprite;
        }
    }
}
