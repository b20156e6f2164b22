/*
 * Fills a play area with junk balls for three rounds, using objects and counts held in a PlayMaker
 * FSM. Each round first mutes bump sounds and destroys the current balls, then spawns its required
 * names and fills the remaining count from a pool. Each spawn clones the FSM's template at a
 * random point in the spawn zone, parents the clone under the junk root and appends it to the
 * FSM's "liveJunk" array. Start must run before any spawn, because it caches the zone collider and
 * root transform.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.Serialization;
using System.Linq;

namespace NorlaNia
{
	public class ClawMachineNameResolver : MonoBehaviour
	{
		[SerializeField] private PlayMakerFSM gameFSM;
		[System.Serializable]
		public class NameKVP
		{
			public string spriteName;
			public string spriteDescription;
		}
		[SerializeField] private List<NameKVP> descriptions;

		[SerializeField] private string[] round1Spawns;
		[FormerlySerializedAs("round2Spawns")]
		[SerializeField] private string[] round2Wants;
		[SerializeField] private string[] round2SpawnPool;
		[SerializeField] private string[] round3SpawnPool;
		/// <summary>
		/// A one-element buffer that DoSpawn reuses so a single spawn does not allocate a new
		/// array.
		/// </summary>
		private string[] scratch = new string[1];

		private BoxCollider2D spawnZoneCollider;
		private Transform junkRootTransform;

		private GameObject JunkRoot { get { return gameFSM.FsmVariables.FindFsmGameObject("junkRoot")?.Value; } }
		private GameObject JunkSpawnZone { get { return gameFSM.FsmVariables.FindFsmGameObject("junkSpawnZone")?.Value; } }
		private GameObject JunkTemplate { get { return gameFSM.FsmVariables.FindFsmGameObject("junkTemplate")?.Value; } }
		private int JunkCount { get { return gameFSM.FsmVariables.FindFsmInt("totalJunkCount").Value; } }

		private void Start()
		{
			spawnZoneCollider = JunkSpawnZone.GetComponent<BoxCollider2D>();
			junkRootTransform = JunkRoot.transform;
		}

		public void ReturningFromFlowchart()
		{
			// Turns bump sounds back on after the round spawn methods muted them.
			ClawMachineJunkBall.SFXMasked = false;
		}

		public void DoRound1Spawns()
		{
			ClawMachineJunkBall.SFXMasked = true;
			DespawnAllJunk();
			// Example: with a total of 10 and three round1Spawns entries, three fixed balls spawn,
			// then seven more draw at random from the same names.
			var leftoverCount = JunkCount;
			for (int i = 0; i < round1Spawns.Length; i++)
			{
				DoSpawn(round1Spawns[i]);
				leftoverCount--;
			}
			// clear is false so the balls spawned just above are kept.
			DoSpawns(round1Spawns, leftoverCount, clear: false);
		}

		public void DoRound2Spawns()
		{
			ClawMachineJunkBall.SFXMasked = true;
			DespawnAllJunk();
			var leftoverCount = JunkCount;
			for (int i = 0; i < round2Wants.Length; i++)
			{
				DoSpawn(round2Wants[i]);
				leftoverCount--;
			}
			DoSpawns(round2SpawnPool, leftoverCount, clear: false);
		}

		public void DoRound3Spawns()
		{
			ClawMachineJunkBall.SFXMasked = true;
			DespawnAllJunk();
			var leftoverCount = JunkCount;
			// The puzzle piece only spawns until found, and while it spawns it uses up one of the
			// count.
			if (!NorlaNiaDataStore.Instance.FoundPuzzlePiece(1))
			{
				DoSpawn("PuzzlePiece");
				leftoverCount--;
			}
			DoSpawn("ClodStripe");
			DoSpawn("Baman");
			DoSpawn("Piderman");
			// Covers the three fixed spawns just above; the count left can now be zero or
			// negative, and one pool ball still spawns in that case.
			leftoverCount -= 3;
			// Each name that the shuffle yields spawns one ball, so if it yields fewer names than
			// the count left, the round ends short of the total.
			foreach(var spawn in round3SpawnPool.Shuffle())
			{
				DoSpawn(spawn);
				leftoverCount--;
				// The check runs after spawning, so the pool stops once the count left is used up
				// (one ball still spawns if none was left).
				if (leftoverCount <= 0) break;
			}
		}

		private void DoSpawn(string singleSpawnName)
		{
			scratch[0] = singleSpawnName;
			DoSpawns(scratch, 1, clear: false);
		}

		private void DoSpawns(string[] validSpriteNames, int spawnCount, bool clear = true)
		{
			// A zero or negative count logs a warning and spawns nothing; for example, a total of
			// 3 with three fixed round-1 spawns reaches this with 0.
			if (spawnCount < 1)
			{
				Debug.LogWarning("Bad spawn count requested " + spawnCount);
				return;
			}

			var liveJunk = gameFSM.FsmVariables.FindFsmArray("liveJunk");
			if (clear) DespawnAllJunk();

			var oldLength = liveJunk.Length;
			// The array grows first and is then filled from the old end, so entries already there
			// keep their slots.
			liveJunk.Resize(liveJunk.Length + spawnCount);
			for (int i = oldLength; i < oldLength + spawnCount; i++)
			{
				var result = SpawnObject(validSpriteNames);
				liveJunk.Set(i, result);
			}

			// Stores the number of balls actually live, which can differ from the configured total.
			gameFSM.FsmVariables.FindFsmInt("liveJunkCount").Value = liveJunk.Length;
		}

		private GameObject SpawnObject(string[] validSpriteNames)
		{
			var bounds = spawnZoneCollider.bounds;
			// Lerp with independent random 0 to 1 factors picks a point inside the spawn zone
			// collider's bounds.
			var randPos = new Vector2(Mathf.Lerp(bounds.min.x, bounds.max.x, Random.Range(0f, 1f)),
				Mathf.Lerp(bounds.min.y, bounds.max.y, Random.Range(0f, 1f)));
			var result = Instantiate(JunkTemplate);
			var resultBall = result.GetComponent<ClawMachineJunkBall>();
			resultBall.transform.SetParent(junkRootTransform);
			resultBall.transform.localPosition = randPos;
			resultBall.Spawn(validSpriteNames);
			// The clone is activated only after its parent, position and sprite have been set.
			result.SetActive(true);
			return result;
		}

		public void DespawnAllJunk()
		{
			var liveJunk = gameFSM.FsmVariables.FindFsmArray("liveJunk");
			foreach (var obj in liveJunk.objectReferences)
			{
				// Each entry is cast to GameObject, which is the only type DoSpawns stores in this
				// array.
				Destroy(((GameObject)obj));
			}
			// Emptying the array and zeroing liveJunkCount keeps the FSM's array and count in
			// step.
			liveJunk.Resize(0);
			gameFSM.FsmVariables.FindFsmInt("liveJunkCount").Value = 0;
		}

		public string GetFullName(string spriteName)
		{
			// Returns null for an unknown name or when the list is null.
			return descriptions?.FirstOrDefault(d => d.spriteName == spriteName)?.spriteDescription;
		}
	}
}
