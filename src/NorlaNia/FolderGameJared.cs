/*
 * Fires the GivePhone trigger and lets callers yield until layer 0 leaves the GivePhone state. Its
 * phone show and hide calls go to FolderGameHelper.
 */
using System.Collections;
using UnityEngine;

namespace NorlaNia
{
    [RequireComponent(typeof(Animator))]
    public class FolderGameJared : MonoBehaviour
    {
        [SerializeField] FolderGameHelper helper;
        Animator animator;

        Animator Animator
            => animator ? animator : animator = GetComponent<Animator>();

        public IEnumerator GivePhoneAsync()
        {
            Animator.SetTrigger("GivePhone");
            // Waits two frames so the transition into GivePhone has begun. Polling sooner could
            // see the earlier state and end the loop at once.
            yield return null;
            yield return null;
            while (Animator.GetCurrentAnimatorStateInfo(0).IsName("GivePhone"))
            {
                yield return null;
            }
        }

        public void HideRealPhone()
        {
            helper.HideRealPhone();
        }

        public void ShowRealPhone()
        {
            Debug.Log("FolderGameJared.ShowRealPhone");
            helper.ShowRealPhone();
        }
    }
}
