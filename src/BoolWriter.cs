/*
 * Sets a chosen Animator bool parameter to a fixed value each time its attached state is entered.
 */
using UnityEngine;
using UnityEngine.UI;


public class BoolWriter : StateMachineBehaviour
{
    public bool value = false;
    public string paramName = "showHand";

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Nothing here resets the parameter when the state exits.
        animator.SetBool(paramName, value);
    }
}
