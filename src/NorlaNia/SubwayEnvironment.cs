/*
 * Sets up a subway ride scene and ends it after a random duration. Awake either switches to the
 * night layout and returns early, or shows the normal layout, picks a first NPC and adds further
 * NPCs that are mutually compatible. Start draws the ride length. Update accumulates unpaused time
 * and calls CompleteLongTravel once that length is passed. All the pause and unpause methods share
 * the one TimerPaused flag, so any unpause releases any pause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NorlaNia {
    public class SubwayEnvironment : MonoBehaviour {
        [SerializeField]
        private GameObject normalEnvironmentRoot;
        [SerializeField]
        private GameObject nightEnvironmentRoot;
        [SerializeField]
        private GameObject conductorTriggerRoot;
        [HideInInspector, SerializeField]
        private GameObject[] allNpcs;
        [SerializeField]
        private NorlaNiaDataStore dataStore;
        /// <summary>
        /// Equality and hashing use only root, so the selected-NPC HashSet treats two entries with
        /// the same root as one; a null root hashes to 0.
        /// </summary>
        [Serializable]
        public class NpcDO {
            public GameObject root;
            // root UNION compatible must not be empty in order to avoid null graphical states
            public GameObject[] compatibleNpcs;
            public int Idx { get; set; }
            public bool Complete {
                get {
                    return false;
                }
            }

            /// <summary>
            /// Compares GameObject references in the compatible list; an NPC's own root counts as
            /// compatible with itself only if it is listed there.
            /// </summary>
            public bool CompatibleWith(GameObject go) {
                return compatibleNpcs.Contains(go);
            }

            public override int GetHashCode() {
                return root != null ? root.GetHashCode() : 0;
            }
            public override bool Equals(object obj) {
                return obj != null && obj is NpcDO && (obj as NpcDO).root == root;
            }
        }

        [SerializeField]
        private NpcDO[] npcs;
        [SerializeField]
        private float maidProbability = 0.3f;
        [SerializeField]
        private NpcDO[] maids;
        [SerializeField]
        private Vector2 rideDurationTime;
        private NpcDO selectedNPC;
        HashSet<NpcDO> selectedNPCs = new HashSet<NpcDO>();
        [SerializeField]
        private Vector2Int spawnCount;

        private float selectedDuration;
        private float time;
        private int numToSpawn;
        #region Time
        public bool TimerPaused { get; set; }
        public void PauseTimer() {
            TimerPaused = true;
        }
        public void UnpauseTimer() {
            TimerPaused = false;
        }

        public void StartOldestMaidDialog() {
            TimerPaused = true;
        }

        public void EndOldestMaidDialog() {
            TimerPaused = false;
        }

        #endregion
        /// <summary>
        /// Searches the regular NPCs first, then the maids; returns null when the root is in
        /// neither list.
        /// </summary>
        private NpcDO GetDataFor(GameObject root) {
            var found = npcs.FirstOrDefault(npc => npc.root == root);
            if (found == null) {
                found = maids.FirstOrDefault(npc => npc.root == root);
            }

            return found;
        }
        protected void Awake() {
            // The night flag is reset here, so the next ride defaults to the normal layout. The
            // night layout spawns no NPCs, and because Awake returns early the component stays
            // enabled, so Start and Update still time the ride.
            if (NorlaNiaStateMachine.Instance.NightTrolly) {
                NorlaNiaStateMachine.Instance.NightTrolly = false;
                normalEnvironmentRoot.SetActive(false);
                nightEnvironmentRoot.SetActive(true);
                return;
            } else {
                normalEnvironmentRoot.SetActive(true);
                nightEnvironmentRoot.SetActive(false);
                float rando = UnityEngine.Random.value;
                // The conductor trigger is shown only when GetEverBeatConstance is true and
                // LongTravelShowNPC is set.
                conductorTriggerRoot.SetActive(dataStore.GetEverBeatConstance() && NorlaNiaStateMachine.Instance.LongTravelShowNPC);
            }

            // Maid selection requires LongTravelShowNPC, an OldMaid win and no OlderMaid win. Each
            // maid is given its array index, and the first maid that is not Complete becomes the
            // first NPC. If no maid is chosen, a regular NPC is picked at random.
            if (NorlaNiaStateMachine.Instance.LongTravelShowNPC &&
                dataStore.GameWon("OldMaid") &&
                !dataStore.GameWon("OlderMaid")
            ) {
                for (int i = 0; i < maids.Length; i++) {
                    maids[i].Idx = i;
                }

                for (int i = 0; i < maids.Length; i++) {
                    if (!maids[i].Complete) {
                        selectedNPC = maids[i];
                        break;
                    }
                }
            }

            if (selectedNPC == null) {
                selectedNPC = npcs[UnityEngine.Random.Range(0, npcs.Length)];
            }

            selectedNPC.root.SetActive(true);
            selectedNPCs.Add(selectedNPC);
            // The integer Range excludes its maximum, so the +1 makes spawnCount.y inclusive:
            // spawnCount (1,3) gives 1, 2 or 3 NPCs in total, including the first.
            numToSpawn = UnityEngine.Random.Range(spawnCount.x, spawnCount.y + 1);
            for (int i = 1; i < numToSpawn; i++) { // start at 1 since we already have 1
                // Candidates come from the most recently added NPC's compatible list, passed
                // through Shuffle. A candidate is taken only if its data is not already chosen and
                // every chosen NPC lists it. For example, with A chosen, B from A's list can be
                // taken; the next round draws from B's list, and C qualifies only if both A and B
                // list it. When no candidate qualifies the loop stops, so fewer than numToSpawn
                // NPCs may appear.
                GameObject firstCompatibleNextNpc = selectedNPC.compatibleNpcs.Shuffle()
                .FirstOrDefault(npcRoot => {
                    NpcDO npc = GetDataFor(npcRoot);
                    return !selectedNPCs.Contains(npc) &&
                        // all NPCs chosen currently are compatible with this npc
                        selectedNPCs.All(s => s.CompatibleWith(npcRoot));
                });
                if (firstCompatibleNextNpc == null) { break; }
                selectedNPC = GetDataFor(firstCompatibleNextNpc);
                selectedNPC.root.SetActive(true);
                selectedNPCs.Add(selectedNPC);
            }

            // Without a destination the component is disabled here, which skips Start and Update
            // until it is re-enabled, so the ride never completes from this scene.
            if (string.IsNullOrEmpty(NorlaNiaStateMachine.Instance.LongTravelDestination)) {
                enabled = false;
            }
        }

        protected void Start() {
            dataStore.ClearExhausted();
            // A duration in seconds drawn from the float Range, which includes both
            // rideDurationTime.x and rideDurationTime.y.
            selectedDuration = UnityEngine.Random.Range(rideDurationTime.x, rideDurationTime.y);
            time = 0;
        }

        /// <summary>
        /// Uses scaled deltaTime, so a zero time scale also holds the ride. The test is strictly
        /// greater than, and the component disables itself, so CompleteLongTravel is called only
        /// once.
        /// </summary>
        protected void Update() {
            if (!TimerPaused) {
                time += Time.deltaTime;
                if (time > selectedDuration) {
                    NorlaNiaStateMachine.Instance.CompleteLongTravel();
                    enabled = false;
                }
            }
        }
    }
}
