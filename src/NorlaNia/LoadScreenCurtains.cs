/*
 * Forwards curtain close and open sound cues to the serialized NorlaNiaLoadingState.
 */
using UnityEngine;

namespace NorlaNia
{
    public class LoadScreenCurtains : MonoBehaviour
    {
        [SerializeField]
        private NorlaNiaLoadingState loadingState;

        public void CueCurtainCloseSFX()
        {
            loadingState.CueCurtainCloseSFX();
        }

        public void CueCurtainOpenSFX()
        {
            loadingState.CueCurtainOpenSFX();
        }
    }
}
