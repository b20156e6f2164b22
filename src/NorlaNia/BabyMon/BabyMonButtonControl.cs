/*
 * Toggles and resets a set of buttons through the PlayMakerFSM found on each button or its
 * children. When disabling, RESET is sent first so each button returns to its start state before
 * its FSM stops. ResetAll skips the button whose name equals protect.
 */
using UnityEngine;

namespace NorlaNia.BabyMon
{
    public class BabyMonButtonControl : MonoBehaviour
    {

        [SerializeField]
        private GameObject[] buttons;

        public void SetButtonsActive(bool active)
        {
            foreach (GameObject button in buttons)
            {
                if (!active)
                {
                    button.GetComponentInChildren<PlayMakerFSM>().SendEvent("RESET");
                }
                button.GetComponentInChildren<PlayMakerFSM>().enabled = active;
            }
        }

        public void ResetAll(string protect = null)
        {
            foreach (GameObject button in buttons)
            {
                if (button.name == protect) continue;
                button.GetComponentInChildren<PlayMakerFSM>().SendEvent("RESET");
            }
        }
    }
}
