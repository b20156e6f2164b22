/*
 * Runs a round-based rhythm minigame and supplies PlayMaker actions for Lua scripting and 2D
 * physics. Three Koreographer event IDs feed three handlers, but only the one matching the FSM's
 * "round" integer copies its event text into TargetEventPayload. IsCorrectSinger and DoBonk then
 * compare that payload against the four singers or "ALL". DoStartRhythmGame must run first: it
 * clears the end flags, starts the lead-in and gives each lane the current round's events whose
 * payload matches it. Update then counts down, starts the music and sets Complete once the audio
 * stops. Note objects are recycled through a stack, and each FSM action applies its value on entry
 * and optionally every frame.
 */
using NorlaNia.FSMActions;
using NorlaNia.GleeClub;
using ZalnoFen.Audio;
using SonicBloom.Koreo;
using SonicBloom.Koreo.Players;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorlaNia.GleeClub
{
    /// <summary>
    /// Wired up in the Inspector: the lanes, the four singers, the disco ball, the music player and
    /// the PlayMaker FSM that holds the current round and the active singer.
    /// </summary>
    public class RhythmGameController : MonoBehaviour
    {
        /// <summary>
        /// Half-width of the hit window. At 80 ms, input up to 80 ms before or after a note counts,
        /// so the whole window spans 160 ms.
        /// </summary>
        [Tooltip("The number of milliseconds (both early and late) within which input will be detected as a Hit.")]
        [Range(8.0f, 150.0f)]
        public float hitWindowRangeInMS = 80.0f;

        /// <summary>
        /// Multiplied by the hit window in WindowSizeInUnits to turn the time window into a
        /// distance along a lane.
        /// </summary>
        [Tooltip("The number of units traversed per second by Note Objects.")]
        public float noteSpeed = 1.0f;

        [Tooltip("The list of Lane Controller objects that represent a lane for an event to travel down.")]
        public List<LaneController> noteLanes = new List<LaneController>();
        /// <summary>
        /// Only used in Awake, to fade out whatever its conductor is playing before the minigame
        /// music starts.
        /// </summary>
        public ConductorProxyPlug bgmProxyPlug;

        [Tooltip("The payload ID of the track to use for target generation.")]
        public string[] eventIDs;

        [Tooltip("The archetype (blueprints) to use for generating notes.  Can be a prefab.")]
        public NoteObject noteObjectArchetype;
        
        /// <summary>
        /// A value of zero or less skips the countdown, and InitializeLeadIn starts the music
        /// player at once.
        /// </summary>
        [Tooltip("The amount of time in seconds to provide before playback of the audio begins.  Changes to this value are not immediately handled during the lead-in phase while playing in the Editor.")]

        public float leadInTime;
        [Tooltip("The Audio Source through which the Koreographed audio will be played.  Be sure to disable 'Auto Play On Awake' in the Music Player.")]
        public AudioSource audioCom;
        [Tooltip("The sync driver")]
        public MultiMusicPlayer musicPlayer;

        public PlayMakerFSM gameFSM;

        public Animator discoBallAnimator;

        public GleeClubSinger FLSinger;
        public GleeClubSinger MLSinger;

        public GleeClubSinger MRSinger;

        public GleeClubSinger FRSinger;

        /// <summary>
        /// Each of these looks up the Animator again on every access, and needs the matching singer
        /// field to be assigned.
        /// </summary>
        public Animator FLAnimator => FLSinger.GetComponent<Animator>();
        public Animator MLAnimator => MLSinger.GetComponent<Animator>();
        public Animator MRAnimator => MRSinger.GetComponent<Animator>();
        public Animator FRAnimator => FRSinger.GetComponent<Animator>();

        /// <summary>
        /// Filled by the round handlers from the event text and cleared to empty by
        /// DoStartRhythmGame. IsCorrectSinger treats an empty value as any singer being correct.
        /// </summary>
        public string TargetEventPayload { get; set; }

        /// <summary>
        /// Stays true through the lead-in, becomes false when the music player is told to play, and
        /// is set back to true when a run ends.
        /// </summary>
        public bool WaitingToStart { get; private set; } = true;

        /// <summary>
        /// Set in Update when the audio stops after the countdown, and reset by DoStartRhythmGame.
        /// </summary>
        public bool Complete { get; private set; } = false;

        /// <summary>
        /// Gates Update. It is set at the end of DoStartRhythmGame and cleared when the run ends,
        /// so a new start is allowed again.
        /// </summary>
        private bool started;
        private bool paused;
        /// <summary>
        /// Makes the end-of-run block in Update fire at most once per run.
        /// </summary>
        private bool signaledEnd;
        /// <summary>
        /// Seconds of lead-in still left, clamped at zero. DelayedSampleTime uses it to shift the
        /// sample time back.
        /// </summary>
        private float leadInTimeLeft;
        /// <summary>
        /// Lead-in minus the Koreographer event delay. With a 3 s lead-in and a 0.1 s delay,
        /// playback starts after 2.9 s.
        /// </summary>
        private float timeLeftToPlay;
        private Koreography playingKoreo;
        /// <summary>
        /// Holds inactive note objects for reuse by GetFreshNoteObject, last returned first out.
        /// </summary>
        private Stack<NoteObject> noteObjectPool = new Stack<NoteObject>();

        bool Paused
        {
            get
            {
                return paused;
            }

            set
            {
                // Only a real change touches the audio source, so setting the same value twice
                // does not call Pause or UnPause again.
                if (paused != value)
                {
                    paused = value;
                    if (value)
                    {
                        audioCom.Pause();
                    }
                    else
                    {
                        audioCom.UnPause();
                    }
                }
            }
        }

        public float NoteSpeed
        {
            get
            {
                return noteSpeed;
            }
        }

        public float HitWindowRangeMS
        {
            get
            {
                return hitWindowRangeInMS;
            }
        }

        [NaughtyAttributes.ShowNativeProperty]
        public int HitWindowSampleWidth
        {
            get
            {
                // Returns -1 until a Koreography is loaded, because the sample rate comes from it.
                if (!playingKoreo)
                {
                    return -1;
                }
                // Converts milliseconds to samples. At 80 ms and 44100 Hz this gives 0.08 × 44100
                // = 3528 samples on each side of a note.
                return (int)(.001f * hitWindowRangeInMS * SampleRate);
            }
        }

        [NaughtyAttributes.ShowNativeProperty]
        public float WindowSizeInUnits
        {
            get
            {
                // At 5 units per second and 80 ms, this gives 5 × 0.08 = 0.4 units.
                return noteSpeed * (hitWindowRangeInMS * .001f);
            }
        }

        [NaughtyAttributes.ShowNativeProperty]
        public int SampleRate
        {
            get
            {
                if (!playingKoreo)
                {
                    return -1;
                }
                return playingKoreo.SampleRate;
            }
        }

        [NaughtyAttributes.ShowNativeProperty]
        public int LatestSampleTime
        {
            get
            {
                // Returns -1 outside Play mode or before a Koreography is loaded.
                if (!Application.isPlaying || !playingKoreo) { return -1; }
                return playingKoreo.GetLatestSampleTime();
            }
        }

        [NaughtyAttributes.ShowNativeProperty]
        public int DelayedSampleTime
        {
            get
            {
                if (!Application.isPlaying || !playingKoreo) { return -1; }
                // Subtracts the remaining lead-in, converted to samples and scaled by pitch. With
                // 0.5 s left at 48000 Hz and pitch 1, the value is 24000 samples behind
                // LatestSampleTime, and the two meet when the countdown reaches zero.
                return LatestSampleTime - (int)(audioCom.pitch * leadInTimeLeft * SampleRate);
            }
        }

        /// <summary>
        /// Matching ignores letter case. "ALL" maps to the disco ball, and any other unknown name
        /// yields null.
        /// </summary>
        GameObject GetGOForShortName(string shortName)
        {
            switch (shortName.ToUpperInvariant())
            {
                case "FL":
                    return FLSinger.gameObject;
                case "ML":
                    return MLSinger.gameObject;
                case "MR":
                    return MRSinger.gameObject;
                case "FR":
                    return FRSinger.gameObject;
                case "ALL":
                    return discoBallAnimator.gameObject;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Read from the FSM variable "round" on every access, so it follows the FSM as the round
        /// changes.
        /// </summary>
        int Round => gameFSM.FsmVariables.FindFsmInt("round").Value;

        GameObject FSMActiveSinger => gameFSM.FsmVariables.FindFsmGameObject("activeSinger").Value;

        GameObject[] singerRoots;
        /// <summary>
        /// Built once on first access and cached, so later changes to the singer fields are not
        /// seen here.
        /// </summary>
        GameObject[] SingerRoots { get { return singerRoots = singerRoots ?? new[] { FLSinger.gameObject, MLSinger.gameObject, MRSinger.gameObject, FRSinger.gameObject }; } }

        /// <summary>
        /// Fires the "Miss" animation trigger on whoever the current payload targets.
        /// </summary>
        public void DoBonk()
        {
            if (string.IsNullOrEmpty(TargetEventPayload))
            {
                Debug.LogWarning("DoBonk called with null event payload?");
                return;
            }

            // For "ALL", every singer except the one the FSM marks as active gets the trigger.
            // This comparison is exact, while GetGOForShortName ignores case.
            if (TargetEventPayload == "ALL")
            {
                foreach (var singer in SingerRoots)
                {
                    if (singer != FSMActiveSinger)
                    {
                        singer.GetComponent<Animator>().SetTrigger("Miss");
                    }
                }
                return;
            }

            // A single short name resolves here. An unknown name only logs a warning, and no
            // trigger fires.
            var target = GetGOForShortName(TargetEventPayload);
            if (target)
            {
                target.GetComponent<Animator>().SetTrigger("Miss");
            }
            else
            {
                Debug.LogWarning("Bad shortname lookup for bonk: " + TargetEventPayload);
            }
        }

        /// <summary>
        /// The checks run in a fixed order, and the first one that matches decides the result.
        /// </summary>
        public bool IsCorrectSinger(GameObject activeSinger)
        {
            // No current target, so any answer counts as correct.
            if (string.IsNullOrEmpty(TargetEventPayload))
            {
                return true;
            }

            // "ALL" counts as correct only while the disco ball's "Spinning" flag is set. In that
            // case the active singer is ignored, even if it is null.
            if (TargetEventPayload == "ALL" && discoBallAnimator.GetBool("Spinning"))
            {
                return true;
            }

            if (activeSinger == null)
            {
                return false;
            }

            // The short names are compared exactly here, so lower-case payloads fall through to
            // false.
            if (TargetEventPayload == "FL" && activeSinger == FLSinger.gameObject)
            {
                return true;
            }
            if (TargetEventPayload == "ML" && activeSinger == MLSinger.gameObject)
            {
                return true;
            }
            if (TargetEventPayload == "MR" && activeSinger == MRSinger.gameObject)
            {
                return true;
            }
            if (TargetEventPayload == "FR" && activeSinger == FRSinger.gameObject)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Spins the disco ball, switches every singer to its solo track, and fades the ambient
        /// light toward "startAmbientColor" over half a second.
        /// </summary>
        public void StartSingAll()
        {
            discoBallAnimator.SetBool("Spinning", true);
            FLSinger.CutToSoloTrack();
            MLSinger.CutToSoloTrack();
            MRSinger.CutToSoloTrack();
            FRSinger.CutToSoloTrack();
            // Cancels any fade still running on this object, so a Start fade and a Stop fade never
            // drive the light at the same time.
            LeanTween.cancel(gameObject);
            // The fade starts from the light as it is now. At f = 0.5 the light is halfway to the
            // target color.
            var startingColor = RenderSettings.ambientLight;
            // Reads the color from the PlayMakerFSM component on this GameObject, not through the
            // gameFSM field.
            var targetColor = GetComponent<PlayMakerFSM>().FsmVariables.GetFsmColor("startAmbientColor").Value;
            LeanTween.value(gameObject, 0.0f, 1.0f, 0.50f).setOnUpdate((float f) =>
            {
                RenderSettings.ambientLight = Color.Lerp(startingColor, targetColor, f);
            });
        }

        /// <summary>
        /// Mirrors StartSingAll: it stops the ball, returns the singers to the choir track and
        /// fades toward "targetAmbientColor".
        /// </summary>
        public void StopSingAll()
        {
            discoBallAnimator.SetBool("Spinning", false);
            FLSinger.CutToChoirTrack();
            MLSinger.CutToChoirTrack();
            MRSinger.CutToChoirTrack();
            FRSinger.CutToChoirTrack();
            LeanTween.cancel(gameObject);
            var startingColor = RenderSettings.ambientLight;
            var targetColor = GetComponent<PlayMakerFSM>().FsmVariables.GetFsmColor("targetAmbientColor").Value;
            LeanTween.value(gameObject, 0.0f, 1.0f, 0.50f).setOnUpdate((float f) =>
            {
                RenderSettings.ambientLight = Color.Lerp(startingColor, targetColor, f);
            });
        }

        /// <summary>
        /// All three handlers are registered at once, and the round check picks which one acts. In
        /// round 2, only Round2 events change the payload.
        /// </summary>
        void HandleKoreographyRoundOne(KoreographyEvent ev)
        {
            if (Round == 1)
            {
                TargetEventPayload = ev.GetTextValue();
            }
        }

        void HandleKoreographyRoundTwo(KoreographyEvent ev)
        {
            if (Round == 2)
            {
                TargetEventPayload = ev.GetTextValue();
            }
        }
        void HandleKoreographyRoundThree(KoreographyEvent ev)
        {
            if (Round == 3)
            {
                TargetEventPayload = ev.GetTextValue();
            }
        }

        /// <summary>
        /// Paired with OnDisable, so the callbacks are registered only while this component is
        /// enabled.
        /// </summary>
        void OnEnable()
        {
            Koreographer.Instance.RegisterForEvents("GleeClub-Round1", HandleKoreographyRoundOne);
            Koreographer.Instance.RegisterForEvents("GleeClub-Round2", HandleKoreographyRoundTwo);
            Koreographer.Instance.RegisterForEvents("GleeClub-Round3", HandleKoreographyRoundThree);

        }

        void OnDisable()
        {
            Koreographer.Instance.UnregisterForEvents("GleeClub-Round1", HandleKoreographyRoundOne);
            Koreographer.Instance.UnregisterForEvents("GleeClub-Round2", HandleKoreographyRoundTwo);
            Koreographer.Instance.UnregisterForEvents("GleeClub-Round3", HandleKoreographyRoundThree);
        }


        /// <summary>
        /// Fades out the background music over 0.5 s with easeInQuad, then links each lane to this
        /// controller.
        /// </summary>
        void Awake()
        {
            if (bgmProxyPlug && bgmProxyPlug.Conductor)
            {
                bgmProxyPlug.Conductor.StopAll(0.50f, LeanTweenType.easeInQuad, null);
            }
            for (int i = 0; i < noteLanes.Count; i++)
            {
                noteLanes[i].Initialize(this);
            }
        }

        [NaughtyAttributes.Button("Start!")]
        public void DoStartRhythmGame()
        {
            // Guards against starting again while a run is active.
            if (started) { return; }
            Complete = false;
            signaledEnd = false;
            TargetEventPayload = "";
            // Stops any earlier playback first, so with no lead-in the Play in InitializeLeadIn
            // restarts straight away.
            musicPlayer.Stop();
            InitializeLeadIn();
            // Always takes the first Koreography the Koreographer has loaded.
            playingKoreo = Koreographer.Instance.GetKoreographyAtIndex(0);

            // Track index is the round minus one, so round 1 reads track 0. It needs a round of at
            // least 1 and a matching track.
            var trackContents = playingKoreo.GetTrackAtIndex(Round - 1).GetAllEvents();
            // Lanes are emptied first, so events from an earlier round do not carry over.
            noteLanes.ForEach(lane => lane.ClearEvents());
            // An event goes to every lane whose name matches its text, and events with empty text
            // go to no lane.
            foreach (var koreoEvent in trackContents)
            {
                foreach (var lane in noteLanes)
                {
                    var payload = koreoEvent.GetTextValue();
                    if (!string.IsNullOrEmpty(payload) && lane.DoesMatchTrackName(payload))
                    {
                        lane.AddEventToLane(koreoEvent);
                    }
                }
            }

            // Set last, so Update starts working only after the lanes have been filled.
            started = true;
        }

        /// <summary>
        /// Either arms the countdown that Update consumes, or starts the music player at once when
        /// there is no lead-in.
        /// </summary>
        private void InitializeLeadIn()
        {
            if (leadInTime > 0)
            {
                WaitingToStart = true;
                leadInTimeLeft = leadInTime;
                // Shortening the wait by the event delay starts the audio that much sooner.
                timeLeftToPlay = leadInTime - Koreographer.Instance.EventDelayInSeconds;
            }
            else
            {
                WaitingToStart = false;
                musicPlayer.Play();
            }
        }

        void Update()
        {
            // Nothing happens until a run has started, or while paused.
            if (!started || Paused) { return; }

            UpdateInternalValues();

            // Handle the Lead-in Time.
            if (leadInTimeLeft > 0)
            {
                // Clamped at zero, so DelayedSampleTime never shifts past the latest sample time.
                leadInTimeLeft = Mathf.Max(leadInTimeLeft - Time.deltaTime, 0.0f);
            }

            // Handle waiting to start.
            if (timeLeftToPlay > 0)
            {
                // Counts down in frame time, and the crossing frame starts playback.
                timeLeftToPlay -= Time.deltaTime;
                if (timeLeftToPlay <= 0.0f)
                {
                    // Actually start playback now.
                    WaitingToStart = false;
                    musicPlayer.Play();

                    // Round it out for consistency.
                    timeLeftToPlay = 0.0f;
                }
            }
            else if (!audioCom.isPlaying && !signaledEnd)
            {
                // Reached only once the countdown is over. When the audio stops, the run ends
                // once: Complete is raised and started is cleared, so Update goes idle.
                musicPlayer.Stop();
                Complete = true;
                signaledEnd = true;
                WaitingToStart = true;
                started = false;
            }
        }

        void UpdateInternalValues()
        {
        }

        /// <summary>
        /// Reuses a pooled object when one exists, otherwise clones the archetype. Either way the
        /// object comes back active and enabled.
        /// </summary>
        public NoteObject GetFreshNoteObject()
        {
            NoteObject obj;

            if (noteObjectPool.Count > 0)
            {
                obj = noteObjectPool.Pop();
            }
            else
            {
                obj = Instantiate(noteObjectArchetype);
            }

            obj.gameObject.SetActive(true);
            obj.enabled = true;

            return obj;
        }

        /// <summary>
        /// Null is ignored. Otherwise the object is disabled and deactivated before being pushed,
        /// so pooled objects stay hidden.
        /// </summary>
        public void ReturnNoteObjectToPool(NoteObject obj)
        {
            if (obj != null)
            {
                obj.enabled = false;
                obj.gameObject.SetActive(false);
                noteObjectPool.Push(obj);
            }
        }

        /// <summary>
        /// Rewinds audio and timings, restarts every lane, and then runs the lead-in again.
        /// </summary>
        public void Restart()
        {
            audioCom.Stop();
            audioCom.time = 0.0f;
            // Flushed before playingKoreo is replaced, so the pending delayed events of the old
            // Koreography are dropped.
            Koreographer.Instance.FlushDelayQueue(playingKoreo);
            playingKoreo = Koreographer.Instance.GetKoreographyAtIndex(0);
            playingKoreo.ResetTimings();

            for (int i = 0; i < noteLanes.Count; i++)
            {
                noteLanes[i].Restart();
            }

            // And start over, to style.
            InitializeLeadIn();
        }
    }
}

namespace NorlaNia.FSMActions
{
    using HutongGames.PlayMaker;

    /// <summary>
    /// Allows a user to execute Lua commands from a TextAsset.
    /// </summary>
    [ActionCategory(ActionCategory.Script)]
    [Tooltip("Runs TextAsset containing lua code and optionally waits for it to end.")]
    public class RunLuaFile : FsmStateAction
    {
        /// <summary>
        /// A text file containing the lua script you want to start!
        /// </summary>
        [RequiredField]
        [Tooltip("A text file containing the lua script you want to start!")]
        public TextAsset luaFile;
        /// <summary>
        /// Should this Finish() immediately after it begins executing, or wait for complete?
        /// </summary>
        [Tooltip("Should this Finish() immediately after it begins executing, or wait for complete?")]
        public FsmBool waitForComplete = true;
        /// <summary>
        /// Run the script as a Lua coroutine so execution can be yielded for asynchronous operations.
        /// </summary>
        [Tooltip("Run the script as a Lua coroutine so execution can be yielded for asynchronous operations.")]
        public bool runAsCoroutine = true;
        /// <summary>
        /// The lua environment to run the script within (will default to instantiating one)
        /// </summary>
        [Tooltip("The lua environment to run the script within (will default to instantiating one)")]
        public Fungus.LuaEnvironment luaEnvironment;

        /// <summary>
        /// Inspector defaults: no file, no environment, and both flags on.
        /// </summary>
        public override void Reset()
        {
            luaFile = null;
            luaEnvironment = null;
            waitForComplete = true;
            runAsCoroutine = true;
        }

        /// <summary>
        /// Checks the inputs, finds an environment, runs the script, and finishes now or from the
        /// callback.
        /// </summary>
        public override void OnEnter()
        {
            if (!luaFile)
            {
                LogError("Lua script missing!");
                Finish();
                return;
            }

            if (luaEnvironment == null)
            {
                // Falls back to GetLua when no environment is assigned. The result is stored in
                // the field, so later entries reuse it.
                luaEnvironment = Fungus.LuaEnvironment.GetLua();
            }

            if (luaEnvironment == null)
            {
                LogError("No Lua Environment found");
                Finish();
                return;
            }

            // The environment is initialized before every run.
            luaEnvironment.InitEnvironment();
            // The debuggable environment takes the TextAsset directly. Otherwise the text is
            // compiled under the asset name plus ".lua" and then run.
            if (luaEnvironment is ZalnoFen.Lua.DebuggableLuaEnvironment)
            {
                (luaEnvironment as ZalnoFen.Lua.DebuggableLuaEnvironment).RunLuaFile(luaFile, runAsCoroutine, OnLuaScriptFinished);
            }
            else
            {
                luaEnvironment.RunLuaFunction(luaEnvironment.LoadLuaFunction(luaFile.text, luaFile.name + ".lua"), runAsCoroutine, OnLuaScriptFinished);
            }

            // When not waiting, the action finishes right away, and the finish callback then does
            // nothing.
            if (!waitForComplete.Value)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {

        }

        /// <summary>
        /// Finishes the state action only when it was told to wait, which is when the script ends.
        /// </summary>
        protected void OnLuaScriptFinished(MoonSharp.Interpreter.DynValue value)
        {
            if (waitForComplete.Value)
            {
                Finish();
            }
        }
    }
}

namespace NorlaNia.FSMActions
{
    using HutongGames.PlayMaker;

    /// <summary>
    /// Allows a user to execute Lua commands from a string.
    /// </summary>
    [ActionCategory(ActionCategory.Script)]
    [Tooltip("Runs string containing lua code and optionally waits for it to end.")]
    public class RunLuaString : FsmStateAction
    {
        /// <summary>
        /// A string containing the lua script you want to run!
        /// </summary>
        [UIHint(UIHint.TextArea)]
        [Tooltip("A string containing the lua script you want to run!")]
        public string luaCode;
        /// <summary>
        /// Should this Finish() immediately after it begins executing, or wait for complete?
        /// </summary>
        [Tooltip("Should this Finish() immediately after it begins executing, or wait for complete?")]
        public FsmBool waitForComplete = true;
        /// <summary>
        /// Run the script as a Lua coroutine so execution can be yielded for asynchronous operations.
        /// </summary>
        [Tooltip("Run the script as a Lua coroutine so execution can be yielded for asynchronous operations.")]
        public bool runAsCoroutine = true;
        /// <summary>
        /// The lua environment to run the script within (will default to instantiating one)
        /// </summary>
        [Tooltip("The lua environment to run the script within (will default to instantiating one)")]
        public Fungus.LuaEnvironment luaEnvironment;

        /// <summary>
        /// Inspector defaults: empty code, no environment, waiting on, coroutine off.
        /// </summary>
        public override void Reset()
        {
            luaCode = string.Empty;
            luaEnvironment = null;
            waitForComplete = true;
            runAsCoroutine = false;
        }

        /// <summary>
        /// Follows the same order as RunLuaFile: check the code, find or fetch an environment,
        /// initialize it, run, then finish now or from the callback.
        /// </summary>
        public override void OnEnter()
        {
            if (string.IsNullOrEmpty(luaCode))
            {
                LogError("No lua script provided!");
                Finish();
                return;
            }

            if (luaEnvironment == null)
            {
                luaEnvironment = Fungus.LuaEnvironment.GetLua();
            }

            if (luaEnvironment == null)
            {
                LogError("No Lua Environment found");
                Finish();
                return;
            }

            luaEnvironment.InitEnvironment();

            // The chunk is named after the owning GameObject plus ".lua".
            luaEnvironment.DoLuaString(luaCode, Owner.name + ".lua", runAsCoroutine, OnLuaScriptFinished);

            if (!waitForComplete.Value)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {

        }

        /// <summary>
        /// Finishes only when waitForComplete is set, because otherwise OnEnter has already
        /// finished.
        /// </summary>
        protected void OnLuaScriptFinished(MoonSharp.Interpreter.DynValue value)
        {
            if (waitForComplete.Value)
            {
                Finish();
            }
        }
    }
}

namespace NorlaNia.FSMActions
{
    using HutongGames.PlayMaker;

    /// <summary>
    /// Sets the value of a float variable in the global Lua store.
    /// </summary>
    [ActionCategory(ActionCategory.Script)]
    [Tooltip("Set the value of a Float Variable in the LuaStore.")]
    public class SetLuaFloat : FsmStateAction
    {
        /// <summary>
        /// The name of the float in Lua.
        /// </summary>
        [RequiredField]
        [Tooltip("The name of the Lua variable.")]
        public FsmString variableName;
        /// <summary>
        /// The value to store.
        /// </summary>
        [RequiredField]
        [Tooltip("Set the value of the variable.")]
        public FsmFloat setValue;
        /// <summary>
        /// Repeat every frame. Useful if the value is changing.
        /// </summary>
        [Tooltip("Repeat every frame. Useful if the value is changing.")]
        public bool everyFrame;

        /// <summary>
        /// Inspector defaults: no name, no value, and a single write.
        /// </summary>
        public override void Reset()
        {
            variableName = "";
            setValue = null;
            everyFrame = false;
        }

        /// <summary>
        /// Writes once and finishes, unless everyFrame keeps the action alive so OnUpdate writes
        /// again each frame.
        /// </summary>
        public override void OnEnter()
        {
            DoSetLuaFloat();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoSetLuaFloat();
        }

        /// <summary>
        /// Each missing input logs a warning and skips the write, without finishing the action.
        /// </summary>
        void DoSetLuaFloat()
        {
            if (setValue == null || setValue.IsNone)
            {
                LogWarning("No value provided to SetLuaFloat.");
                return;
            }

            if (variableName == null || variableName.IsNone || string.IsNullOrEmpty(variableName.Value))
            {
                LogWarning("No variable name provided to SetLuaFloat.");
                return;
            }

            if (ZalnoFen.Lua.GlobalLuaStore.Instance == null)
            {
                LogWarning("SetLuaFloat could not resolve GlobalLuaStore; bailing!!!");
                return;
            }

            // The write only happens once the value, the name and the store are all present.
            ZalnoFen.Lua.GlobalLuaStore.Instance.SetFloat(variableName.Value, setValue.Value);
        }
    }
}

namespace NorlaNia.FSMActions
{
    using HutongGames.PlayMaker;
    using HutongGames.PlayMaker.Actions;

    /// <summary>
    /// Sets a Rigidbody2D's angular velocity to a given value.
    /// </summary>
    [ActionCategory(ActionCategory.Physics2D)]
    [ActionTarget(typeof(GameObject), "gameObject", true)]
    [Tooltip("Sets a Rigidbody2D's angular velocity to a given value.")]
    public class SetAngularVelocity2D : ComponentAction<Rigidbody2D>
    {
        /// <summary>
        /// Gameobject containing a Rigidbody2D.
        /// </summary>
        [RequiredField]
        [CheckForComponent(typeof(Rigidbody2D))]
        [Tooltip("Gameobject containing a Rigidbody2D.")]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// The angularVelocity.
        /// </summary>
        public FsmFloat velocity;
        /// <summary>
        /// Set the velocity every frame.
        /// </summary>
        public bool everyFrame;

        public override void Reset()
        {
            gameObject = null;
            velocity = null;
            everyFrame = false;
        }

        /// <summary>
        /// A null velocity finishes the action even when everyFrame is set, since there is nothing
        /// to apply.
        /// </summary>
        public override void OnEnter()
        {
            DoSetVelocity();

            if (velocity == null || !everyFrame)
            {
                Finish();
            }
        }

        /// <summary>
        /// Asks the FSM to send FixedUpdate calls, so every-frame writes follow the physics step.
        /// </summary>
        public override void OnPreprocess()
        {
            Fsm.HandleFixedUpdate = true;
        }

        public override void OnFixedUpdate()
        {
            DoSetVelocity();
        }

        /// <summary>
        /// Quietly skips the write if the velocity, the target or its Rigidbody2D is missing.
        /// </summary>
        void DoSetVelocity()
        {

            if (velocity == null)
            {
                return;
            }

            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go == null)
            {
                return;
            }

            var rigidBody2d = go.GetComponent<Rigidbody2D>();
            if (rigidBody2d == null)
            {
                return;
            }

            // Sets the body's angular velocity directly.
            rigidBody2d.angularVelocity = velocity.Value;
        }
    }
}

namespace NorlaNia.FSMActions
{
    using HutongGames.PlayMaker;
    using HutongGames.PlayMaker.Actions;

    /// <summary>
    /// Sets a HingeJoint2D motor values.
    /// </summary>
    [ActionCategory(ActionCategory.Physics2D)]
    [ActionTarget(typeof(GameObject), "gameObject", true)]
    [Tooltip("Sets a HingeJoint2D motor values.")]
    public class SetHingeJoint2DMotor : ComponentAction<HingeJoint2D>
    {
        /// <summary>
        /// Gameobject containing a HingeJoint2D.
        /// </summary>
        [RequiredField]
        [CheckForComponent(typeof(HingeJoint2D))]
        [Tooltip("Gameobject containing a HingeJoint2D.")]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// Enable the motor or not.
        /// </summary>
        public FsmBool useMotor;
        /// <summary>
        /// The target motor speed.
        /// </summary>
        public FsmFloat motorSpeed;
        /// <summary>
        /// The maximum allowed motor torque. Set to decent force like 15000 to make it rotate.
        /// </summary>
        public FsmFloat maxMotorTorque;
        /// <summary>
        /// Set the motor values every frame.
        /// </summary>
        public bool everyFrame;

        public override void Reset()
        {
            gameObject = null;

            // Each field starts as a variable reference, and any field left None is skipped in
            // DoSetMotor, so the joint keeps its own value for it.
            useMotor = new FsmBool { UseVariable = true };
            motorSpeed = new FsmFloat { UseVariable = true };
            maxMotorTorque = new FsmFloat { UseVariable = true };

            everyFrame = false;
        }

        public override void OnEnter()
        {
            DoSetMotor();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoSetMotor();
        }

        void DoSetMotor()
        {
            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go == null)
            {
                return;
            }

            var hingeJoint2d = go.GetComponent<HingeJoint2D>();
            if (hingeJoint2d == null)
            {
                return;
            }

            // JointMotor2D is a struct, so this is a copy. It is edited and then assigned back
            // below, or the changes would be lost.
            var jointMotor2d = hingeJoint2d.motor;

            if (motorSpeed != null && !motorSpeed.IsNone)
            {
                jointMotor2d.motorSpeed = motorSpeed.Value;
            }

            if (maxMotorTorque != null && !maxMotorTorque.IsNone)
            {
                jointMotor2d.maxMotorTorque = maxMotorTorque.Value;
            }

            hingeJoint2d.motor = jointMotor2d;

            // useMotor is applied separately, after the motor values have been written.
            if (useMotor != null && !useMotor.IsNone)
            {
                hingeJoint2d.useMotor = useMotor.Value;
            }
        }
    }
}

namespace NorlaNia.FSMActions
{
    using HutongGames.PlayMaker;
    using HutongGames.PlayMaker.Actions;

    /// <summary>
    /// Sets a TargetJoint2D target to a given value.
    /// </summary>
    [ActionCategory(ActionCategory.Physics2D)]
    [ActionTarget(typeof(GameObject), "gameObject", true)]
    [Tooltip("Sets a TargetJoint2D target to a given value.")]
    public class SetTargetJoint2DTarget : ComponentAction<TargetJoint2D>
    {
        /// <summary>
        /// Gameobject containing a TargetJoint2D.
        /// </summary>
        [RequiredField]
        [CheckForComponent(typeof(TargetJoint2D))]
        [Tooltip("Gameobject containing a TargetJoint2D.")]
        public FsmOwnerDefault gameObject;
        /// <summary>
        /// The new target position.
        /// </summary>
        [UIHint(UIHint.Variable)]
        public FsmVector2 target;
        /// <summary>
        /// Set the target position every frame.
        /// </summary>
        public bool everyFrame;

        public override void Reset()
        {
            gameObject = null;
            target = null;
            everyFrame = false;
        }

        /// <summary>
        /// A null target finishes the action even when everyFrame is set.
        /// </summary>
        public override void OnEnter()
        {
            DoSetPosition();

            if (target == null || !everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoSetPosition();
        }

        void DoSetPosition()
        {
            if (target == null)
            {
                return;
            }

            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go == null)
            {
                return;
            }

            var targetJoint2d = go.GetComponent<TargetJoint2D>();
            if (targetJoint2d == null)
            {
                return;
            }

            // Moves the point the joint pulls toward. Every-frame updates run in OnUpdate, not in
            // the physics step.
            targetJoint2d.target = target.Value;
        }
    }
}
