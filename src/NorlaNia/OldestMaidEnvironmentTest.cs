/*
 * On Start, unlocks the OlderMaid portrait in the assigned data store.
 */
using UnityEngine;

namespace NorlaNia
{
    public class OldestMaidEnvironmentTest : MonoBehaviour
    {
        [SerializeField]
        private NorlaNiaDataStore dataStore;

        private void Start()
        {
            dataStore.PortraitUnlocked(CollectibleCharacter.OlderMaid);
        }
    }
}
