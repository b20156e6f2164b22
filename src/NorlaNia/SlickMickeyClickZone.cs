/*
 * A hover zone that also reports clicks: a release on its collider passes its card and block name
 * to the helper.
 */
using NaughtyAttributes;
using UnityEngine;

namespace NorlaNia
{
    [RequireComponent(typeof(Collider2D))]
    public class SlickMickeyClickZone : SlickMickeyHoverZone
    {
        [SerializeField]
        private string flowchartBlockName;

        private void OnEnable()
        {
        }

        private void OnDisable()
        {
            this.SetState(false);
        }

        /// <summary>
        /// Unity calls this only when both the press and the release happen on this collider.
        /// </summary>
        private void OnMouseUpAsButton()
        {
            this.helper.CardClicked(this.card, this.flowchartBlockName);
        }
    }
}
