/*
 * Passes folder game events on to the phone and the UI root. ShowRealPhone resets the folder UI to
 * its first screen before snapping the phone to full opacity with the flag set true. HideRealPhone
 * snaps it to zero with the flag false.
 */
using UnityEngine;

namespace NorlaNia
{
    public class FolderGameHelper : MonoBehaviour
    {
        [SerializeField] PhoneBehaviour phone;
        [SerializeField] FolderGameRoot uiRoot;

        public void StartGame()
        {
            uiRoot.ShowFirstScreen();
        }

        public void HideRealPhone()
        {
            phone.SnapOpacity(0, false);
        }

        public void ShowRealPhone()
        {
            Debug.Log("FolderGameHelper.ShowRealPhone");
            uiRoot.ShowFirstScreen();
            phone.SnapOpacity(1, true);
        }

        public void EnablePhoneInteraction()
        {
            phone.EnableInteraction();
        }

        public void DisablePhoneInteraction()
        {
            phone.DisableInteraction();
        }
    }
}
