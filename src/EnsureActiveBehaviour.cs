/*
 * On wake, activates each listed object that is inactive on its own, and skips null entries.
 */
using UnityEngine;
using UnityEngine.UI;


public class EnsureActiveBehaviour : MonoBehaviour
{
    [SerializeField]
    private GameObject[] ensureThese;

    protected virtual void Awake() {

        foreach (var e in ensureThese) {
            if (e && !e.activeSelf) {
                e.SetActive(true);
            }
        }

    }
}
