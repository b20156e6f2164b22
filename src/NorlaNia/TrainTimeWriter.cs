/*
 * Each frame the state runs, stores its progress within the current loop in a float parameter,
 * e.g. 3.4 loops stores 0.4.
 */
using UnityEngine;

namespace NorlaNia {
    public class TrainTimeWriter : StateMachineBehaviour {
        public string floatParamName;

        override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
            animator.SetFloat(floatParamName, Mathf.Repeat(stateInfo.normalizedTime, 1.0f));
        }
    } // End Class TrainTimeWriter
} // End Namespace NorlaNia
