/*
 * Picks the event system to use. On wake it activates the inControlEventSystem object and removes
 * the native one, destroying it in play mode but only deactivating it in edit mode, where this
 * also runs.
 */
using UnityEngine;


[ExecuteInEditMode]
public class SelectableEventSystemBehaviour : MonoBehaviour
{
    [SerializeField]
    private GameObject nativeEventSystem;
    [SerializeField]
    private GameObject inControlEventSystem;


    protected virtual void Awake() {
            // Make sure this is active
            if (inControlEventSystem) {
                inControlEventSystem.SetActive(true);
            }
            if (nativeEventSystem) {
                // In edit mode the object is only deactivated, so the scene's object is kept.
                if (Application.isPlaying) {
                    Destroy(nativeEventSystem);
                } else {
                    nativeEventSystem.SetActive(false);
                }
            }
    }
}
