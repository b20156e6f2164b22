/*
 * Reads and writes all game state through the SaveDepot singleton, split between a transient store
 * that InitializeNewGame and GameOver wipe and a persistent store kept across playthroughs. Keys
 * come from the constant names and format strings, so any reader and writer of a value must use
 * the same constant. Time of day is kept as two transient integers; AddMinutes updates them and
 * raises TimeChanged, and NextEvent compares them against the fixed SpecialEvents table.
 * SaveFungusVariables and LoadFungusVariables copy Fungus flowchart variables to and from the
 * transient store under scene-scoped keys. On load, some variables are filled from other state
 * instead of from saved values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fungus;
using NaughtyAttributes;
using ZalnoFen;
using ZalnoFen.Serialization;
using UnityEngine;

namespace NorlaNia
{
    public class NorlaNiaDataStore : MonoBehaviour
    {
        /// <summary>
        /// Cached reference filled on first use of Instance.
        /// </summary>
        private static NorlaNiaDataStore instance;

        /// <summary>
        /// Searches the scene once and caches the result. Unity's overloaded bool test treats a
        /// destroyed component as false, so a destroyed instance triggers a fresh search; the
        /// result is null when no such component exists.
        /// </summary>
        public static NorlaNiaDataStore Instance
        {
            get
            {
                if (!instance)
                    return instance = FindObjectOfType<NorlaNiaDataStore>();
                else
                    return instance;
            }
        }

        /// <summary>
        /// Plain keys for single values; the time, tutorial, sign-of-life, exhausted and petrified
        /// keys are used with the transient store, and the playthrough and total keys with the
        /// persistent store.
        /// </summary>
        public const string TimeMinutesKey = "TimeMinutes";
        public const string TimeHoursKey = "TimeHours";
        public const string TutorialPhaseKey = "TutorialPhase";
        public const string PlaythoughKey = "PlaythoughCount";
        public const string SignOfLifeKey = "SignOfLife";

        /// <summary>
        /// Filled by String.Format with a CollectibleCharacter, which writes the enum member's
        /// name, e.g. PortraitUnlocked_Maria.
        /// </summary>
        public const string PortraitUnlockedFormat = "PortraitUnlocked_{0}";

        public const string PortraitPlacedFormat = "PortraitPlaced_{0}";

        public const string PortraitUnlockedTotalKey = "PortraitUnlockedTotal";

        public const string PuzzlePieceFormat = "PuzzleFound_{0}";

        public const string PuzzlePiecePlacedFormat = "PuzzlePlaced_{0}";

        public const string PuzzleFoundTotalKey = "PuzzleFoundTotal";

        /// <summary>
        /// Scene name first, variable key second: scene "Kitchen" and variable "score" give
        /// "Fungus-Kitchen::score", so same-named variables in different scenes stay apart.
        /// </summary>
        public const string FungusVariableFormat = "Fungus-{0}::{1}";

        /// <summary>
        /// Filled with the sequence's integer value, not its name, so renaming an enum member keeps
        /// old saves valid but renumbering does not.
        /// </summary>
        public const string ShyTexterSequenceFormat = "ShyTexterSequence-{0}";

        public const string GameWonFormat = "GameWon-{0}";

        public const string GameCompleteFormat = "GameComplete-{0}";

        public const string PersistentTalkedToFormat = "PersistentTalkedTo-{0}";

        public const string ExhaustedListKey = "ExhaustedList";

        public const string AidenPetrifiedKey = "AidenIsPetrified";

        public const string NinthStreetKey = "WorldUnlockedNinthStreet";

        /// <summary>
        /// Index 0, 1 and 2 select the three sequences below; any other index throws
        /// ArgumentException naming parameter "i".
        /// </summary>
        public static int[] GetOrderForPuzzle(int i)
        {
            switch (i)
            {
                case 0:
                    return Puzzle1UnlockSequence;
                case 1:
                    return Puzzle2UnlockSequence;
                case 2:
                    return Puzzle3UnlockSequence;
                default:
                    throw new ArgumentException("Bad index for resolving unlock sequence " + i, "i");
            }
        }

        /// <summary>
        /// Each of the three sequences holds every number from 0 to 15 exactly once.
        /// </summary>
        public static readonly int[] Puzzle1UnlockSequence = new int[]
        {
            7,2,11,13,
            12,15,5,14,
            6,1,3,8,
            9,0,4,10,
        };

        public static readonly int[] Puzzle2UnlockSequence = new int[]
        {
            12,6,2,7,
            15,1,11,9,
            3,13,10,5,
            14,0,8,4,
        };

        public static readonly int[] Puzzle3UnlockSequence = new int[]
        {
            4,7,6,2,
            5,12,3,13,
            11,14,1,9,
            0,8,15,10,
        };

        /// <summary>
        /// NextEvent picks entries by position, so their order must stay earliest first.
        /// </summary>
        public static readonly NorlaNiaTime[] SpecialEvents = new NorlaNiaTime[]
        {
            new NorlaNiaTime() { hours = 10, minutes = 0, description="SafeCode" },
            new NorlaNiaTime() { hours = 16, minutes = 0, description="Shoes" },
            new NorlaNiaTime() { hours = 19, minutes = 0, description="Maze" },
        };

        /// <summary>
        /// Static, so subscribers outlive any one store instance. In this class only AddMinutes
        /// raises it; InitializeTime and DebugSetTime change the time without raising it.
        /// </summary>
        public static event Action<NorlaNiaTime> TimeChanged;

        /// <summary>
        /// Scene names that MarkGameWon checks; all four must be won for the card achievement, and
        /// the same rule applies to ArtGames.
        /// </summary>
        private static readonly string[] CardGames = new[] {
            "SlickMickey",
            "OldMaid",
            "OlderMaid",
            "OldestMaid",
        };

        private static readonly string[] ArtGames = new[] {
            "Ouija",
            "MatchInheritance",
            "ArtDealer",
            "Instagram",
        };

        /// <summary>
        /// Reads 0 when no time has been written, e.g. before InitializeTime.
        /// </summary>
        public int TimeHours
        {
            get { return SaveDepot.GetTransient(TimeHoursKey, 0); }
        }

        public int TimeMinutes
        {
            get { return SaveDepot.GetTransient(TimeMinutesKey, 0); }
        }

        /// <summary>
        /// Builds a new object on every read, so changing the returned object does not change the
        /// stored time; AddMinutes writes the fields back itself.
        /// </summary>
        public NorlaNiaTime Time
        {
            get
            {
                return new NorlaNiaTime(TimeHours, TimeMinutes);
            }
        }

        /// <summary>
        /// Shares its name with the SaveDepot type, so SaveDepot.StorageLocation below still
        /// resolves to the nested type while member calls go through this property.
        /// </summary>
        private SaveDepot SaveDepot
        {
            get { return SaveDepot.Instance; }
        }

        private NorlaNiaLuaStore LuaStore
        {
            get { return NorlaNiaLuaStore.Instance; }
        }

        /// <summary>
        /// Picks the first event whose hour plus 15 minutes is still ahead. Each event stays "next"
        /// until a quarter hour after it starts, so MinutesUntilNextEvent can be negative during
        /// that window.
        /// </summary>
        public NorlaNiaTime NextEvent
        {
            get
            {
                NorlaNiaTime next = null;
                var now = Time;
                if (now.hours < 10 || (now.hours == 10 && now.minutes < 15))
                {
                    next = SpecialEvents[0];
                }
                else if (now.hours < 16 || (now.hours == 16 && now.minutes < 15))
                {
                    next = SpecialEvents[1];
                }
                else if (now.hours < 19 || (now.hours == 19 && now.minutes < 15))
                {
                    next = SpecialEvents[2];
                }

                // From 19:15 onward no event matches and this throws, so callers must not read
                // NextEvent late in the day.
                if (next == null)
                    throw new InvalidOperationException("Bad next event. Current time: " + now.ToString());
                return next;
            }
        }

        /// <summary>
        /// Example: at 9:40 the next event is 10:00, giving 600 - 580 = 20; at 10:10 it is still
        /// 10:00, giving 600 - 610 = -10.
        /// </summary>
        public int MinutesUntilNextEvent
        {
            get
            {
                // The large constant keeps any countdown from reaching an event.
                if (NorlaNiaStateMachine.DemoMode)
                {
                    // no event in demo mode!
                    return 10000;
                }
                return NextEvent.TotalMinutes - Time.TotalMinutes;
            }
        }

        protected void Awake()
        {
            // Nothing to do here now, the class just sidesteps all Awake-related issues by
            // deferring initialization until it's actually used.
        }

        #region //Saves//
        /// <summary>
        /// Forwards to SaveDepot with an optional description and screenshot.
        /// </summary>
        public void Save(string description = "", Texture2D screenshot = null)
        {
            SaveDepot.Save(description, screenshot);
        }

        /// <summary>
        /// Clears transient data before setting the time and sign of life; reversing the order
        /// would erase them. Persistent data such as the playthrough count is untouched.
        /// </summary>
        public void InitializeNewGame()
        {
            SaveDepot.ClearTransient();
            InitializeTime();
            SaveDepot.SetTransient(SignOfLifeKey, true);

            // GetPlaythrough returns -1 only when the count was never written, so only the very
            // first new game sets it to 1.
            if (GetPlaythrough() == -1)
            {
                SaveDepot.SetPersistent(PlaythoughKey, 1);
            }
        }

        /// <summary>
        /// True only after InitializeNewGame has run and before transient data is cleared, since
        /// nothing else in this class sets the flag.
        /// </summary>
        public bool HasLiveSaveData()
        {
            return SaveDepot.GetTransient(SignOfLifeKey, false);
        }

        /// <summary>
        /// Wipes the current run, including the sign of life, then advances the persistent
        /// playthrough count.
        /// </summary>
        public void GameOver()
        {
            SaveDepot.ClearTransient();
            // next playthrough
            int playthroughs = SaveDepot.GetPersistent(PlaythoughKey, 1);
            // The default here is 1, not -1 as in GetPlaythrough, so an unset count becomes 2.
            playthroughs++;
            SaveDepot.SetPersistent(PlaythoughKey, playthroughs);
        }

        /// <summary>
        /// With no stored count, GetPlaythrough gives -1 and this stores 0.
        /// </summary>
        public void IncrementPlaythrough()
        {
            SetPlaythrough(GetPlaythrough() + 1);
        }

        public void SetPlaythrough(int playthrough)
        {
            SaveDepot.SetPersistent(PlaythoughKey, playthrough);
        }

        public int GetPlaythrough()
        {
            return SaveDepot.GetPersistent(PlaythoughKey, -1);
        }

        public void ClearTransient()
        {
            SaveDepot.ClearTransient();
        }

        public void ClearPersistent()
        {
            SaveDepot.ClearPersistent();
        }

        /// <summary>
        /// Returns a fresh empty list when nothing is stored; changes to the list only persist once
        /// a caller writes it back with SetTransient.
        /// </summary>
        private List<string> GetExhaustedList()
        {
            List<string> exhaustedList = SaveDepot.GetTransient<List<string>>(ExhaustedListKey, null);
            if (exhaustedList == null)
            {
                exhaustedList = new List<string>();
            }
            return exhaustedList;
        }

        /// <summary>
        /// Adding the same key twice leaves one entry; the list is written back either way.
        /// </summary>
        public void MarkExhausted(string variableKey)
        {
            var exhaustedList = GetExhaustedList();

            if (!exhaustedList.Contains(variableKey))
                exhaustedList.Add(variableKey);

            SaveDepot.SetTransient(ExhaustedListKey, exhaustedList);
        }

        public void ClearExhausted()
        {
            var exhaustedList = GetExhaustedList();
            exhaustedList.Clear();
            SaveDepot.SetTransient(ExhaustedListKey, exhaustedList);
        }

        /// <summary>
        /// Runs after every MarkGameWon, whatever game was won, so once all card games are won the
        /// achievement unlock is requested again on each later win.
        /// </summary>
        private void CheckCardCheevo()
        {
            if (CardGames.All(scene => GameWon(scene)))
            {
                NorlaNiaStateMachine.Instance.UnlockAchievement("AllCards");
            }
        }

        private void CheckArtCheevo()
        {
            if (ArtGames.All(scene => GameWon(scene)))
            {
                NorlaNiaStateMachine.Instance.UnlockAchievement("AllArts");
            }
        }

        /// <summary>
        /// Persistent, so it survives GameOver, unlike the per-run GameWon flags.
        /// </summary>
        public bool GetEverBeatConstance()
        {
            return SaveDepot.GetPersistent<bool>("EverBeatConstance", false);
        }

        /// <summary>
        /// Transient per-run flag keyed as GameWon-&lt;scene&gt;.
        /// </summary>
        public bool GameWon(string gameSceneName)
        {
            return SaveDepot.GetTransient(String.Format(GameWonFormat, gameSceneName), false);
        }

        /// <summary>
        /// The won flag is written before the achievement checks so the game just won counts toward
        /// them.
        /// </summary>
        public void MarkGameWon(string gameSceneName)
        {
            // store this to persistent
            if (gameSceneName == "OlderMaid")
            {
                SaveDepot.SetPersistent<bool>("EverBeatConstance", true);
            }

            SaveDepot.SetTransient(String.Format(GameWonFormat, gameSceneName), true);
            CheckCardCheevo();
            CheckArtCheevo();
        }

        public bool GameIsComplete(string gameSceneName)
        {
            return SaveDepot.GetTransient(String.Format(GameCompleteFormat, gameSceneName), false);
        }

        public void MarkGameComplete(string gameSceneName)
        {
            SaveDepot.SetTransient(String.Format(GameCompleteFormat, gameSceneName), true);
        }
        #endregion

        #region //MISC local data//

        /// <summary>
        /// NONE counts as already seen, so callers never wait on it.
        /// </summary>
        public bool SawShyTexterSequence(ShyTexterSequence sequence)
        {
            if (sequence == ShyTexterSequence.NONE) return true;

            return SaveDepot.GetPersistent(String.Format(ShyTexterSequenceFormat, (int)sequence), false);
        }

        /// <summary>
        /// Returns true only when the flag changes from unseen to seen; NONE and repeats return
        /// false without writing.
        /// </summary>
        public bool MarkSawShyTexterSequence(ShyTexterSequence sequence)
        {
            if (sequence == ShyTexterSequence.NONE) return false;
            if (SawShyTexterSequence(sequence)) return false;

            SaveDepot.SetPersistent(String.Format(ShyTexterSequenceFormat, (int)sequence), true);
            return true;
        }

        /// <summary>
        /// Other characters only log a warning and are still read normally.
        /// </summary>
        public bool GetTalkedToPersistent(CollectibleCharacter character)
        {
            if (character == CollectibleCharacter.NONE)
                return false;

            if (character != CollectibleCharacter.Maria && character != CollectibleCharacter.Clancy)
            {
                Debug.LogWarning("Persistent talked to only usable for Maria and Clancy; you've been warned!");
            }

            string key = String.Format(PersistentTalkedToFormat, character);
            return SaveDepot.GetPersistent(key, false);
        }

        /// <summary>
        /// Returns true only on first marking; NONE and repeat calls write nothing.
        /// </summary>
        public bool SetTalkedToPersistent(CollectibleCharacter character)
        {
            if (character == CollectibleCharacter.NONE)
                return false;

            if (GetTalkedToPersistent(character))
                return false;

            string key = String.Format(PersistentTalkedToFormat, character);
            SaveDepot.SetPersistent(key, true);
            return true;
        }

        /// <summary>
        /// Per-run flag under a literal key, cleared with the other transient data.
        /// </summary>
        public bool TerryPrimed()
        {
            return SaveDepot.GetTransient<bool>("TerryPrimed", false);
        }

        public void MarkTerryPrimed(bool value)
        {
            SaveDepot.SetTransient<bool>("TerryPrimed", value);
        }

        #endregion

        #region Aiden petrification
        public bool AidenIsPetrified()
        {
            return SaveDepot.GetTransient(AidenPetrifiedKey, false);
        }

        public void MarkAidenPetrified()
        {
            SaveDepot.SetTransient(AidenPetrifiedKey, true);
        }
        #endregion

        #region //Portraits//
        /// <summary>
        /// Compares the persistent total with one less than the number of CollectibleCharacter
        /// values.
        /// </summary>
        public bool AllFamilyUnlocked()
        {
            return TotalPortraitsUnlocked() == Enum.GetValues(typeof(CollectibleCharacter)).Length - 1;
        }

        public int TotalPortraitsUnlocked()
        {
            return SaveDepot.GetPersistent(PortraitUnlockedTotalKey, 0);
        }

        public bool PortraitUnlocked(CollectibleCharacter character)
        {
            if (character == CollectibleCharacter.NONE)
                return false;

            return SaveDepot.GetPersistent(String.Format(PortraitUnlockedFormat, character), false);
        }

        /// <summary>
        /// The total and the per-character flag are written only on the first unlock, so repeat
        /// calls cannot inflate the count used by AllFamilyUnlocked.
        /// </summary>
        public bool MarkPortraitUnlocked(CollectibleCharacter character)
        {
            if (character == CollectibleCharacter.NONE)
                return false;

            if (PortraitUnlocked(character))
                return false;

            SaveDepot.SetPersistent(PortraitUnlockedTotalKey, TotalPortraitsUnlocked() + 1);
            SaveDepot.SetPersistent(String.Format(PortraitUnlockedFormat, character), true);
            return true;
        }

        public bool PortraitPlaced(CollectibleCharacter character)
        {
            if (character == CollectibleCharacter.NONE)
                return false;

            return SaveDepot.GetPersistent(String.Format(PortraitPlacedFormat, character), false);
        }

        /// <summary>
        /// Placing is tracked apart from unlocking; nothing here requires an unlocked portrait
        /// first.
        /// </summary>
        public bool MarkPortraitPlaced(CollectibleCharacter character)
        {
            if (character == CollectibleCharacter.NONE)
                return false;

            if (PortraitPlaced(character))
                return false;

            SaveDepot.SetPersistent(String.Format(PortraitPlacedFormat, character), true);
            return true;
        }
        #endregion

        /// <summary>
        /// Keyed by the caller's numeric id with no range check.
        /// </summary>
        public bool PuzzlePiecePlaced(int id)
        {
            return SaveDepot.GetPersistent(String.Format(PuzzlePiecePlacedFormat, id), false);
        }

        public bool MarkPuzzlePlaced(int id)
        {
            if (PuzzlePiecePlaced(id))
                return false;

            SaveDepot.SetPersistent(String.Format(PuzzlePiecePlacedFormat, id), true);
            // Flushed to storage at once, unlike the portrait methods, which wait for a later
            // save.
            SaveDepot.SavePersistent();
            return true;
        }

        public int TotalPuzzlePiecesFound()
        {
            return SaveDepot.GetPersistent(PuzzleFoundTotalKey, 0);
        }

        public bool FoundPuzzlePiece(int id)
        {
            return SaveDepot.GetPersistent(String.Format(PuzzlePieceFormat, id), false);
        }

        /// <summary>
        /// Same first-time-only rule as MarkPortraitUnlocked: the found total rises once per
        /// distinct id and the store is flushed.
        /// </summary>
        public bool MarkFoundPuzzlePiece(int id)
        {
            if (FoundPuzzlePiece(id))
                return false;

            SaveDepot.SetPersistent(PuzzleFoundTotalKey, TotalPuzzlePiecesFound() + 1);
            SaveDepot.SetPersistent(String.Format(PuzzlePieceFormat, id), true);
            SaveDepot.SavePersistent();
            return true;
        }

        #region //Ninth Street//
        /// <summary>
        /// Debug builds always report the street unlocked, whatever is stored.
        /// </summary>
        public bool DidUnlockNinthStreet()
        {
            if (Debug.isDebugBuild) return true;

            return SaveDepot.GetPersistent(NinthStreetKey, false);
        }

        /// <summary>
        /// In debug builds DidUnlockNinthStreet is already true, so this returns false and writes
        /// nothing.
        /// </summary>
        public bool UnlockNinthStreet()
        {
            if (DidUnlockNinthStreet())
                return false;

            SaveDepot.SetPersistent(NinthStreetKey, true);
            return true;
        }
        #endregion

        #region //Misc game logic//

        /// <summary>
        /// Sets the starting time of 8:00 without raising TimeChanged.
        /// </summary>
        [Button("Initialize Time")]
        public void InitializeTime()
        {
            SaveDepot.SetTransient(TimeHoursKey, 8);
            SaveDepot.SetTransient(TimeMinutesKey, 0);
        }

        /// <summary>
        /// Zero or negative amounts are ignored, so time only moves forward. Example: at 8:50,
        /// adding 25 stores 9:15 and raises TimeChanged with that value.
        /// </summary>
        public void AddMinutes(int minutes)
        {
            if (minutes <= 0)
                return;

            var newTime = Time;
            newTime.Add(minutes);
            SaveDepot.SetTransient(TimeHoursKey, newTime.hours);
            SaveDepot.SetTransient(TimeMinutesKey, newTime.minutes);
            TimeChanged?.Invoke(newTime);
        }

        /// <summary>
        /// Writes float, integer, string and boolean variables of the flowchart into the transient
        /// store, public ones only unless onlyPublic is false.
        /// </summary>
        public void SaveFungusVariables(Flowchart flowchart, bool onlyPublic=true)
        {
            string currentSceneName = flowchart.gameObject.scene.name;
            foreach (var variable in flowchart.GetComponents<FloatVariable>())
            {
                if (onlyPublic && variable.Scope != VariableScope.Public)
                    continue;
                string key = String.Format(FungusVariableFormat, currentSceneName, variable.Key);
                SaveDepot.Set(SaveDepot.StorageLocation.Transient, key, variable.Value);
            }

            foreach (var variable in flowchart.GetComponents<IntegerVariable>())
            {
                if (onlyPublic && variable.Scope != VariableScope.Public)
                    continue;
                // These three are filled from the store's own values on load, so saving them would
                // only create unused keys.
                if (variable.Key == "playthrough" || variable.Key == "timeHours" || variable.Key == "timeMinutes")
                    continue;

                string key = String.Format(FungusVariableFormat, currentSceneName, variable.Key);
                SaveDepot.Set(SaveDepot.StorageLocation.Transient, key, variable.Value);
            }

            foreach (var variable in flowchart.GetComponents<StringVariable>())
            {
                if (variable.Key == "lastSceneName")
                    continue;
                if (onlyPublic && variable.Scope != VariableScope.Public)
                    continue;

                string key = String.Format(FungusVariableFormat, currentSceneName, variable.Key);
                SaveDepot.Set(SaveDepot.StorageLocation.Transient, key, variable.Value);
            }

            // These booleans are rebuilt from other state in LoadFungusVariables, so they are
            // skipped here, with the same case-insensitive prefix tests.
            foreach (var variable in flowchart.GetComponents<BooleanVariable>())
            {
                if (variable.Key == "DemoMode" || variable.Key == "foundAllFamily")
                    continue;

                if (variable.Key.StartsWith("PortraitUnlocked", StringComparison.OrdinalIgnoreCase))
                    continue;
                if (variable.Key.StartsWith("Exhausted", StringComparison.OrdinalIgnoreCase))
                    continue;
                if (variable.Key.StartsWith("GameDone", StringComparison.OrdinalIgnoreCase))
                    continue;
                if (variable.Key.StartsWith("GameWon", StringComparison.OrdinalIgnoreCase))
                    continue;

                if (onlyPublic && variable.Scope != VariableScope.Public)
                    continue;

                string key = String.Format(FungusVariableFormat, currentSceneName, variable.Key);
                SaveDepot.Set(SaveDepot.StorageLocation.Transient, key, variable.Value);
            }
        }

        /// <summary>
        /// Mirrors SaveFungusVariables: special keys are filled from live state whatever their
        /// scope, and other variables take saved values.
        /// </summary>
        public void LoadFungusVariables(Flowchart flowchart, bool onlyPublic = true)
        {
            string currentSceneName = flowchart.gameObject.scene.name;
            foreach (var variable in flowchart.GetComponents<FloatVariable>())
            {
                string key = String.Format(FungusVariableFormat, currentSceneName, variable.Key);
                // A variable is overwritten only when its key exists, so values never saved keep
                // their flowchart defaults.
                if (!onlyPublic || variable.Scope == VariableScope.Public)
                {
                    if (SaveDepot.Has(SaveDepot.StorageLocation.Transient, key))
                        variable.Value = SaveDepot.Get(SaveDepot.StorageLocation.Transient, key, 0f);
                }
            }

            foreach (var variable in flowchart.GetComponents<IntegerVariable>())
            {
                // Playthrough and time always come from the store, giving -1 for playthrough and 0
                // for time when unset.
                if (variable.Key == "playthrough")
                {
                    variable.Value = GetPlaythrough();
                    continue;
                }
                if (variable.Key == "timeHours")
                {
                    variable.Value = TimeHours;
                    continue;
                }
                if (variable.Key == "timeMinutes")
                {
                    variable.Value = TimeMinutes;
                    continue;
                }

                string key = String.Format(FungusVariableFormat, currentSceneName, variable.Key);
                if (!onlyPublic || variable.Scope == VariableScope.Public)
                {
                    if (SaveDepot.Has(SaveDepot.StorageLocation.Transient, key))
                        variable.Value = SaveDepot.Get(SaveDepot.StorageLocation.Transient, key, 0);
                }
            }

            foreach (var variable in flowchart.GetComponents<StringVariable>())
            {
                // Filled from the state machine's loading state rather than from saved values.
                if (variable.Key == "lastSceneName")
                {
                    variable.Value = NorlaNiaStateMachine.Instance.LoadingState.PreviousSceneName;
                    continue;
                }

                string key = String.Format(FungusVariableFormat, currentSceneName, variable.Key);
                if (!onlyPublic || variable.Scope == VariableScope.Public)
                {
                    if (SaveDepot.Has(SaveDepot.StorageLocation.Transient, key))
                        variable.Value = SaveDepot.Get<string>(SaveDepot.StorageLocation.Transient, key, null);
                }
            }

            foreach (var variable in flowchart.GetComponents<BooleanVariable>())
            {
                if (variable.Key == "DemoMode")
                {
                    variable.Value = NorlaNiaStateMachine.DemoMode;
                    continue;
                }

                if (variable.Key == "foundAllFamily")
                {
                    variable.Value = AllFamilyUnlocked();
                    continue;
                }

                // "PortraitUnlockedMaria" gives "Maria", parsed case-insensitively; a name that
                // fails to parse logs a warning and leaves the variable unchanged.
                if (variable.Key.StartsWith("PortraitUnlocked", StringComparison.OrdinalIgnoreCase))
                {
                    string characterName = variable.Key.Substring("PortraitUnlocked".Length).Trim();
                    var character = CollectibleCharacter.NONE;
                    if (Enum.TryParse(characterName, true, out character))
                    {
                        variable.Value = PortraitUnlocked(character);
                    }
                    else
                    {
                        Debug.LogWarning("Can't parse family name from variable " + variable.Key);
                    }
                    continue;
                }

                // Tests the variable's own full key, so it matches only when MarkExhausted was
                // given that same key.
                if (variable.Key.StartsWith("Exhausted", StringComparison.OrdinalIgnoreCase))
                {
                    variable.Value = GetExhaustedList().Contains(variable.Key);
                    continue;
                }

                // Drops the eight characters of the prefix: "GameDoneOldMaid" looks up
                // GameIsComplete("OldMaid"). The prefix test ignores case, but the remainder is
                // used as written.
                if (variable.Key.StartsWith("GameDone", StringComparison.OrdinalIgnoreCase))
                {
                    var gameSceneName = variable.Key.Substring(8);
                    variable.Value = GameIsComplete(gameSceneName);
                    continue;
                }

                // Drops the seven-character prefix: "GameWonOuija" reads the transient key
                // GameWon-Ouija.
                if (variable.Key.StartsWith("GameWon", StringComparison.OrdinalIgnoreCase))
                {
                    var gameSceneName = variable.Key.Substring(7);
                    variable.Value = GameWon(gameSceneName);
                    continue;
                }

                string key = String.Format(FungusVariableFormat, currentSceneName, variable.Key);
                if (!onlyPublic || variable.Scope == VariableScope.Public)
                {
                    if (SaveDepot.Has(SaveDepot.StorageLocation.Transient, key))
                        variable.Value = SaveDepot.Get<bool>(SaveDepot.StorageLocation.Transient, key, false);
                }
            }
        }

        /// <summary>
        /// Undoes MarkPortraitPlaced; returns false for NONE or a portrait not placed.
        /// </summary>
        public bool DebugMarkPortraitUnPlaced(CollectibleCharacter character)
        {
            Debug.LogWarning("Un-placing portrait; this is a debug-only action!!!");
            if (character == CollectibleCharacter.NONE)
                return false;

            if (!PortraitPlaced(character))
                return false;

            SaveDepot.SetPersistent(String.Format(PortraitPlacedFormat, character), false);
            return true;
        }

        /// <summary>
        /// Lowers the total along with the flag so it keeps matching the number of unlocked
        /// characters.
        /// </summary>
        public bool DebugMarkPortraitLocked(CollectibleCharacter character)
        {
            Debug.LogWarning("Locking portrait; this is a debug-only action!!!");
            if (character == CollectibleCharacter.NONE)
                return false;

            if (!PortraitUnlocked(character))
                return false;

            SaveDepot.SetPersistent(PortraitUnlockedTotalKey, TotalPortraitsUnlocked() - 1);
            SaveDepot.SetPersistent(String.Format(PortraitUnlockedFormat, character), false);
            return true;
        }

        #endregion

        #region //Debug/Cheats//
        /// <summary>
        /// Reports whether SaveDepot has been initialized.
        /// </summary>
        public bool Initialized
        {
            get { return SaveDepot.Initialized; }
        }

        /// <summary>
        /// Initializes SaveDepot only when it is not initialized yet; each debug action below calls
        /// this first so it can run before normal startup.
        /// </summary>
        [Button("Force Init")]
        public void DebugInitSave()
        {
            if (!SaveDepot.Initialized)
            {
                Debug.LogWarning("Initializing SaveDepot from DataStore debug; please restart before trusting these contents!");
                SaveDepot.Initialize(null);
            }
        }

        /// <summary>
        /// Replaces in-memory data with what SaveDepot loads.
        /// </summary>
        [Button("Force Load")]
        public void DebugForceLoad()
        {
            DebugInitSave();
            SaveDepot.Load();
        }

        [Button("Force Save")]
        public void DebugForceSave()
        {
            DebugInitSave();
            SaveDepot.Save("", null);
        }

        [Button("Clear Transient")]
        public void DebugClearTransient()
        {
            DebugInitSave();
            SaveDepot.ClearTransient();
        }

        [Button("Clear Persistent")]
        public void DebugClearPersistent()
        {
            DebugInitSave();
            SaveDepot.ClearPersistent();
        }

        [Button("Clear All")]
        public void DebugClearAll()
        {
            DebugInitSave();
            SaveDepot.ClearTransient();
            SaveDepot.ClearPersistent();
        }

        [Button("Add 15 minutes")]
        public void DebugAddFifteen()
        {
            DebugInitSave();
            AddMinutes(15);
        }

        [Button("Add 60 minutes")]
        public void DebugAddSixty()
        {
            DebugInitSave();
            AddMinutes(60);
        }

        /// <summary>
        /// Saves right away so the new count reaches storage.
        /// </summary>
        [Button("Set Playthru 1")]
        public void DebugSetPlaythruOne()
        {
            DebugInitSave();
            SetPlaythrough(1);
            DebugForceSave();
        }

        [Button("Set Playthru 2")]
        public void DebugSetPlaythruTwo()
        {
            DebugInitSave();
            SetPlaythrough(2);
            DebugForceSave();
        }

        [Button("Petrify")]
        public void DebugSetAidenPetrified()
        {
            DebugInitSave();
            SaveDepot.SetTransient(AidenPetrifiedKey, true);
        }

        /// <summary>
        /// Overload taking a value, so petrification can also be cleared.
        /// </summary>
        public void DebugSetAidenPetrified(bool value)
        {
            DebugInitSave();
            SaveDepot.SetTransient(AidenPetrifiedKey, value);
        }

        /// <summary>
        /// Writes hours and minutes with no range check and without raising TimeChanged.
        /// </summary>
        public void DebugSetTime(int hours, int minutes)
        {
            DebugInitSave();
            SaveDepot.SetTransient(TimeHoursKey, hours);
            SaveDepot.SetTransient(TimeMinutesKey, minutes);
        }

        /// <summary>
        /// Uses total + 1 as the id: with 3 found it marks id 4, and if id 4 is already found
        /// nothing changes.
        /// </summary>
        [Button("Find Puzzle Piece")]
        public void DebugFindPuzz()
        {
            DebugInitSave();
            MarkFoundPuzzlePiece(TotalPuzzlePiecesFound() + 1);
            DebugForceSave();
        }

        /// <summary>
        /// Logs the playthrough count and current time to the console.
        /// </summary>
        [Button("Populate Debug Str")]
        public void DebugBuildStr()
        {
            DebugInitSave();
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Playthru: {0}\n", GetPlaythrough());
            sb.AppendFormat("Time: {0}\n", Time);
            Debug.Log(sb.ToString());
        }
        #endregion
    }

    /// <summary>
    /// Mutable hour and minute pair used for the game clock and for the SpecialEvents table;
    /// description is a label shown by ToString.
    /// </summary>
    public class NorlaNiaTime
    {
        public string description;
        public int hours;
        public int minutes;

        /// <summary>
        /// Minutes since midnight: 16:15 gives 975.
        /// </summary>
        public int TotalMinutes
        {
            get { return hours * 60 + minutes; }
        }

        /// <summary>
        /// Hour 0 and hour 12 both show as 12; hour 13 shows as 1.
        /// </summary>
        public int TwelveHour
        {
            get
            {
                int h = (hours % 12);
                if (h == 0) return 12;
                return h;
            }
        }

        public bool PM
        {
            get { return hours >= 12; }
        }

        public NorlaNiaTime()
        {

        }

        public NorlaNiaTime(int hours, int minutes)
        {
            this.hours = hours;
            this.minutes = minutes;
        }

        /// <summary>
        /// Carries whole hours out of the minutes: 8:50 plus 75 makes 125 minutes, so hours becomes
        /// 10 and minutes 5.
        /// </summary>
        public void Add(int minutes)
        {
            this.minutes += minutes;
            hours += this.minutes / 60;
            this.minutes = this.minutes % 60;

            // Only hours above 24 are reduced, one day at a time.
            while (hours > 24)
            {
                hours -= 24;
            }
        }

        public override string ToString()
        {
            return String.Format("[LGTime: {0}:{1} ({2})]", hours, minutes, description);
        }
    }

    /// <summary>
    /// Provides the UI scene path through the UIScenePath override that EnsureUIBehaivour declares.
    /// </summary>
    public class NorlaNiaEnsureUIBehaviour : EnsureUIBehaivour
    {
        protected override string UIScenePath
        {
            get
            {
                return "LaterAlligator/Scenes/GlobalUI";
            }
        }
    }
}
