/*
 * Activates or hides an object depending on whether the data store reports its character's
 * portrait as unlocked. The check runs at Start and whenever ForceRefresh is called. The
 * serialized store is used when it is set, otherwise the shared instance.
 */
using UnityEngine;

namespace NorlaNia
{
	public class EndingCharacter : MonoBehaviour
	{
		[SerializeField] private CollectibleCharacter associatedCharacter;
		[SerializeField] private NorlaNiaDataStore dataStore;
		private NorlaNiaDataStore DataStore
		{
			get
			{
				if (!dataStore) return NorlaNiaDataStore.Instance;
				else return dataStore;
			}
		}

		public static void ForceRefresh()
		{
			// Includes inactive objects, so characters hidden by RefreshState are shown again
			// once unlocked.
			foreach (var character in FindObjectsOfType<EndingCharacter>(true))
			{
				if (character) character.RefreshState();
			}
		}

		public void Start()
		{
			RefreshState();
		}

		public void RefreshState()
		{
			gameObject.SetActive(DataStore.PortraitUnlocked(associatedCharacter));
		}
	}
}
