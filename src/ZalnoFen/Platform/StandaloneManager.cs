/*
 * Calls Initialize on the SaveDepot assigned in the inspector when this component wakes.
 */
using UnityEngine;

namespace ZalnoFen.Platform {
    [DisallowMultipleComponent]
    class StandaloneManager : MonoBehaviour {
#pragma warning disable 0649
        [SerializeField] Serialization.SaveDepot saveDepot;
#pragma warning restore 0649

        void Awake() {
            saveDepot.Initialize();
        }
    }
}
