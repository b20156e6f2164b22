/*
 * Switches every direct child of this object inactive or active together; deeper descendants keep
 * their own active flags.
 */
using UnityEngine;

namespace NorlaNia {
    public class ChildDeactivator : MonoBehaviour {
        public void DoDeactivate() {
            foreach(Transform c in transform) {
                c.gameObject.SetActive(false);
            }
        }

        public void DoActivate() {
            foreach(Transform c in transform) {
                c.gameObject.SetActive(true);
            }
        }
    }
}
