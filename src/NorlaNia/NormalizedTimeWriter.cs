/*
 * Keeps a float parameter in step with a state's progress within its current loop; with
 * restoreOnEnter, entry instead resumes the state from the stored value.
 */
using UnityEngine;

namespace NorlaNia {
    public class NormalizedTimeWriter : StateMachineBehaviour {
        public string floatParamName;
        public bool restoreOnEnter = false;

        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
            if(restoreOnEnter) {
                animator.ForceStateNormalizedTime(animator.GetFloat(floatParamName));
                animator.Update(0.0f);
            }
            else {
                // Repeat keeps only the fraction, e.g. 2.25 loops stores 0.25.
                animator.SetFloat(floatParamName, Mathf.Repeat(stateInfo.normalizedTime, 1.0f));
            }
        }

        override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
            animator.SetFloat(floatParamName, Mathf.Repeat(stateInfo.normalizedTime, 1.0f));
        }
    } // End Class
} // End Namespace
