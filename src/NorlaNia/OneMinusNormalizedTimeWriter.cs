/*
 * Writes one minus the state's normalized time to a float parameter each update, e.g. 0.3 gives
 * 0.7.
 */
using UnityEngine;

namespace NorlaNia {
    public class OneMinusNormalizedTimeWriter : StateMachineBehaviour {
        public string floatParamName;

        override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
            animator.SetFloat(floatParamName, 1.0f - stateInfo.normalizedTime);
        }
    }
} // End NorlaNia namespace
