/*
 * Sets a chosen float parameter to a fixed value each time the animator enters the state this
 * behaviour is attached to.
 */
using UnityEngine;

namespace NorlaNia {
    public class SetFloatParamOnEnter : StateMachineBehaviour {
        public string floatParamName;
        public float floatParamValue;

        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
            animator.SetFloat(floatParamName, floatParamValue);
        }
    } // End SetFloatParamOnEnter class
} // End NorlaNia namespace
