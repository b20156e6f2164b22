/*
 * On entering a state, jumps it to the normalized time stored in a float parameter and evaluates
 * the animator at once.
 */
using UnityEngine;

namespace NorlaNia {
    public class NormalizedTimeSetter : StateMachineBehaviour {
        public string floatParamName;

        override public void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex) {
            animator.ForceStateNormalizedTime(animator.GetFloat(floatParamName));
            animator.Update(0.0f);
        }
    }
}
