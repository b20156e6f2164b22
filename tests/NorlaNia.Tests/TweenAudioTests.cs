/*
 * Tests the tween helpers and the music Conductor against the world that StandIn simulates. Each
 * test builds objects or whole scenes in code and advances simulated time with StandIn.RunFor,
 * Step or RunUntil. It then asserts on values that callbacks wrote into locals and logs. The tween
 * tests cover end values, easing midpoints, delays, cancellation, time scale, and the yield
 * instructions that coroutines wait on. The music tests build a Conductor whose child tracks carry
 * AudioSources with 1000 Hz clips, so a sample count reads directly as milliseconds. The helpers
 * share a static scene counter, and every test relies on the base constructor having reset the
 * world.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fungus;
using UnityEngine;
using Xunit;
using ZalnoFen;
using ZalnoFen.Audio;

namespace NorlaNia.Tests
{
    /// <summary>
    /// Issue 6: the LeanTween stand-in, the tween helpers (J14) and the music conductor (J13).
    /// </summary>
    public class TweenAudioTests : StandInTest
    {
        /// <summary>Runs the coroutines a test waits on (the caller's part).</summary>
        class Host : MonoBehaviour { }

        /// <summary>
        /// Creates a new host on each call; coroutines started on it are advanced by the same
        /// simulated frames that drive the tweens.
        /// </summary>
        static Host NewHost() => new GameObject("Host").AddComponent<Host>();

        /// <summary>
        /// Yields the instruction once, so the name is logged only after the instruction stops
        /// keeping the coroutine waiting; its place in the log shows the order against the tweens'
        /// own onComplete entries.
        /// </summary>
        static IEnumerator Wait(CustomYieldInstruction y, List<string> log, string name)
        {
            yield return y;
            log.Add(name);
        }

        // Builds a scene in code and loads it, so serialized fields are set before Awake.
        static int sceneCount;
        /// <summary>
        /// The first call registers "TwaScene1", the next "TwaScene2", and so on; the base class
        /// does not reset the static counter, so names keep growing across tests and never repeat.
        /// Single mode replaces the loaded scenes, while Additive keeps them, which one test needs
        /// for a second scene.
        /// </summary>
        static void Load(Action build, UnityEngine.SceneManagement.LoadSceneMode mode = UnityEngine.SceneManagement.LoadSceneMode.Single)
        {
            string name = "TwaScene" + (++sceneCount);
            StandIn.RegisterScene(name, s => build());
            StandIn.LoadSceneNow(name, mode);
        }

        // A Conductor as the GlobalUI scene holds one: a child per track with an AudioSource (1000 Hz clip) and a port;
        // a "_Loop" track loops through a SamplePreciseLooper.
        static void MakeConductor(string name, params (string track, int samples)[] tracks)
        {
            // Tracks and their components are created before the Conductor and before its fields
            // are set, all inside the scene build, so everything exists when the load runs Awake.
            var go = new GameObject(name);
            foreach (var (track, samples) in tracks)
            {
                var child = new GameObject(track);
                child.transform.SetParent(go.transform, false);
                var source = child.AddComponent<AudioSource>();
                // With playOnAwake off, no track sounds until a transition starts it.
                source.playOnAwake = false;
                source.loop = true;
                // A mono clip of the given sample count at 1000 Hz: 60000 samples last 60 s, and
                // 1500 last 1.5 s.
                source.clip = AudioClip.Create(track, samples, 1, 1000, false);
                // Only names that end in "_Loop" get a looper, such as "maintheme_Loop" in the
                // subtrack test.
                if (track.EndsWith("_Loop")) child.AddComponent<SamplePreciseLooper>();
                child.AddComponent<AudioSourceProxyPort>();
            }
            var conductor = go.AddComponent<Conductor>();
            // The two flags are set through StandIn.SetField, by field name, before Awake reads
            // them.
            StandIn.SetField(conductor, "collectChildrenOnAwake", true);
            StandIn.SetField(conductor, "deactivateChildrenOnAwake", false);
            go.AddComponent<ConductorProxyPort>();
        }

        /// <summary>
        /// Looks the track up through the port registered under the GameObject's name, so it works
        /// only after the scene holding that port has loaded.
        /// </summary>
        static AudioSource Track(string name) => AudioSourceProxyPort.GetByName(name).AudioSource;

        /// <summary>
        /// Checks the distance against 1e-4 rather than exact equality, which absorbs float error
        /// from easing and Euler-angle conversion; the message prints both vectors.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, expected + " != " + actual);

        // ---------------- J14: tweens ----------------

        [Fact]
        public void StartTweenOverloadsEndOnTheirTargetThenCallOnComplete()
        {
            var go = new GameObject("Card");
            var log = new List<string>();
            float f = -1f;
            Color c = default;
            Vector2 v2 = default;
            Vector3 v3 = default;
            // Delay 0.25 s plus 0.5 s duration, so this tween ends at 0.75 s while the other three
            // end at 0.5 s.
            go.StartTween(0f, 10f, 0.5f, x => { f = x; log.Add("f=" + x); }, 0.25f, LeanTweenType.easeOutQuad, onComplete: () => log.Add("f done"));
            go.StartTween(Color.black, Color.white, 0.5f, x => c = x, onComplete: () => log.Add("c done " + c));
            go.StartTween(Vector2.zero, new Vector2(2, 4), 0.5f, x => v2 = x, ease: LeanTweenType.easeInOutQuad, onComplete: () => log.Add("v2 done " + v2));
            go.StartTween(Vector3.one, new Vector3(3, 2, 1), 0.5f, x => v3 = x, ease: LeanTweenType.easeInQuad, onComplete: () => log.Add("v3 done " + v3));

            // At 0.55 s the float tween has run 0.3 of its 0.5 s, which is 0.6 of the way;
            // easeOutQuad gives 1-(1-0.6)^2 = 0.84, so f is about 8.4, inside the asserted range.
            StandIn.RunFor(0.55f);
            Assert.Contains("c done " + Color.white, log);
            Assert.Contains("v2 done " + new Vector2(2, 4), log);
            Assert.Contains("v3 done " + new Vector3(3, 2, 1), log);
            Assert.DoesNotContain("f done", log);            // delayed by 0.25 s
            Assert.InRange(f, 5f, 9.99f);

            // The total becomes 0.8 s, which passes the delayed tween's 0.75 s end.
            StandIn.RunFor(0.25f);
            // The final update writes exactly 10 before onComplete runs, so these are the last two
            // entries.
            Assert.Equal(new[] { "f=10", "f done" }, log.GetRange(log.Count - 2, 2)); // finalize, then onComplete
            Assert.Equal(10f, f);
        }

        [Fact]
        public void LeanTweenDescriptionScaleStretchesDescriptionDurationsButNotDelays()
        {
            var go = new GameObject("Panel");
            float value = 0f;
            bool done = false;
            // Scale is static and multiplies the durations of descriptions.
            LeanTweenDescription.Scale = 2f;     // as VNStateMachine.Awake sets it from UIAnimationScale
            try
            {
                // The duration is scaled to 1 s but the 0.25 s delay is not, so the tween ends at
                // 1.25 s; at 0.75 s it is 0.5 s into its 1 s run.
                go.StartTween(new LeanTweenFloatDescription(0f, 1f, duration: 0.5f, delay: 0.25f), x => value = x, () => done = true);
                StandIn.RunFor(0.75f);
                Assert.InRange(value, 0.45f, 0.55f);     // half of the 1 s (scaled) run after the 0.25 s delay
                Assert.False(done);
                // The total reaches 1.3 s, past the 1.25 s end.
                StandIn.RunFor(0.55f);
                Assert.True(done);
                Assert.Equal(1f, value);
            }
            finally
            {
                // Scale is static shared state, so it is put back even when an assert throws;
                // otherwise later tests would run with doubled durations.
                LeanTweenDescription.Scale = 1f;
            }
        }

        [Fact]
        public void YieldedTweenResumesTheCoroutineWhenItEnds()
        {
            var host = NewHost();
            var log = new List<string>();
            float alpha = 1f;
            // GetEnumerator gives the instruction that the coroutine yields on.
            LTDescr desc = LeanTween.value(host.gameObject, x => alpha = x, 1f, 0f, 0.5f).setOnComplete(() => log.Add("tween done"));
            host.StartCoroutine(Wait(desc.GetEnumerator(), log, "resumed"));

            // At 0.25 s the 0.5 s tween is halfway, so neither entry is logged yet.
            StandIn.RunFor(0.25f);
            Assert.Empty(log);
            Assert.True(StandIn.RunUntil(() => log.Contains("resumed"), 1f));
            // The tween's onComplete is logged before the coroutine resumes.
            Assert.Equal(new[] { "tween done", "resumed" }, log);
            Assert.Equal(0f, alpha);
        }

        [Fact]
        public void TerminatingATweenWaitCompletesItAtOnce()
        {
            var host = NewHost();
            var log = new List<string>();
            float alpha = 1f;
            // A 5 s tween is still running when it is terminated at 0.1 s.
            var wait = LeanTween.value(host.gameObject, x => alpha = x, 1f, 0f, 5f).setOnComplete(() => alpha = 0f).GetEnumerator();
            host.StartCoroutine(Wait(wait, log, "resumed"));
            StandIn.RunFor(0.1f);
            Assert.True(wait.MayTerminate);

            // Terminate completes the tween inside the call, and onComplete sets alpha to 0
            // straight away; afterwards MayTerminate is false.
            wait.Terminate();               // a click: cancel with onComplete
            Assert.Equal(0f, alpha);
            Assert.False(wait.MayTerminate);
            // The waiting coroutine resumes on the next step, not inside Terminate.
            StandIn.Step();
            Assert.Equal(new[] { "resumed" }, log);

            // Without callCompleteOnTerminate the tween stops where it is.
            bool completed = false;
            // The second argument is false, so terminating this instruction does not run
            // onComplete.
            var quiet = new LeanTweenYieldInstruction(LeanTween.value(host.gameObject, 0f, 1f, 5f).setOnComplete(() => completed = true), false);
            quiet.Terminate();
            Assert.False(completed);
            // Even without onComplete, a terminated instruction no longer keeps its coroutine
            // waiting.
            Assert.False(quiet.keepWaiting);
        }

        [Fact]
        public void CompositeWaitsForAllPartsAndTerminatesThemAll()
        {
            var host = NewHost();
            var log = new List<string>();
            // The parts are a 0.25 s tween, a 0.5 s tween and the shared Complete instance; the
            // finished part does not hold the wait, and the composite ends with its longest part.
            var all = new CompositeTerminableInstruction(
                LeanTween.value(host.gameObject, 0f, 1f, 0.25f).setOnComplete(() => log.Add("short")).GetEnumerator(),
                LeanTween.value(host.gameObject, 0f, 1f, 0.5f).setOnComplete(() => log.Add("long")).GetEnumerator(),
                TerminableYieldInstruction.Complete);
            host.StartCoroutine(Wait(all, log, "resumed"));
            // At 0.35 s only the 0.25 s part has finished.
            StandIn.RunFor(0.35f);
            Assert.Equal(new[] { "short" }, log);
            Assert.True(StandIn.RunUntil(() => log.Contains("resumed"), 1f));
            Assert.Equal(new[] { "short", "long", "resumed" }, log);

            log.Clear();
            // The List overload; both tweens are long enough to still be running when Terminate is
            // called.
            var cut = new CompositeTerminableInstruction(new List<TerminableYieldInstruction>
            {
                LeanTween.value(host.gameObject, 0f, 1f, 3f).setOnComplete(() => log.Add("a")).GetEnumerator(),
                LeanTween.value(host.gameObject, 0f, 1f, 4f).setOnComplete(() => log.Add("b")).GetEnumerator(),
            });
            Assert.True(cut.MayTerminate);
            // Terminate completes every part at once, calling their onComplete handlers in list
            // order.
            cut.Terminate();
            Assert.Equal(new[] { "a", "b" }, log);
            Assert.False(cut.keepWaiting);
        }

        [Fact]
        public void AsyncBehavioursRunTheirTweensAndTheirStashRestores()
        {
            // These are assigned inside the build delegate, which runs during Load.
            AsyncCanvasGroupFadeBehaviour fade = null;
            AsyncRectMoveBehaviour move = null;
            AsyncRotateBehaviour rotate = null;
            AsyncScaleBehaviour scale = null;
            Load(() =>
            {
                // A RectTransform is needed because the move works on anchors and the other checks
                // read the rect.
                var go = new GameObject("Panel", typeof(RectTransform));
                go.AddComponent<CanvasGroup>();
                fade = go.AddComponent<AsyncCanvasGroupFadeBehaviour>();
                move = go.AddComponent<AsyncRectMoveBehaviour>();
                // The cached anchors are set before Awake; the move below starts from them rather
                // than from the RectTransform's own anchors.
                StandIn.SetField(move, "cachedAnchorMin", new MaybeVector2(0.1f, 0.1f));
                StandIn.SetField(move, "cachedAnchorMax", new MaybeVector2(0.3f, 0.2f));
                rotate = go.AddComponent<AsyncRotateBehaviour>();
                scale = go.AddComponent<AsyncScaleBehaviour>();
            });
            var rect = (RectTransform)fade.transform;
            var host = NewHost();
            var log = new List<string>();
            // Each stash records the state before any tween starts; LoadStash returns to it later.
            foreach (AsyncBehaviour b in new AsyncBehaviour[] { fade, move, rotate, scale }) b.SaveStash();

            // The move adds (0.5, 0) to the cached anchors, so 0.1,0.1 becomes 0.6,0.1 and 0.3,0.2
            // becomes 0.8,0.2. The scale sets x and y to 2 and leaves z at 1.
            var all = new CompositeTerminableInstruction(
                fade.Fade(0.2f, 0.5f, LeanTweenType.easeInQuad),
                move.Move(new Vector2(0.5f, 0f), 0.5f),
                rotate.RotateTo(new Vector3(0, 0, 90), 0.5f),
                scale.Scale(new Vector2(2, 2), 0.5f));
            host.StartCoroutine(Wait(all, log, "done"));
            StandIn.RunFor(0.25f);
            Assert.True(fade.Running && move.Running && rotate.Running && scale.Running);
            Assert.True(StandIn.RunUntil(() => log.Contains("done"), 1f));
            Assert.Equal(0.2f, fade.GetComponent<CanvasGroup>().alpha);
            Near(new Vector2(0.6f, 0.1f), rect.anchorMin);
            Near(new Vector2(0.8f, 0.2f), rect.anchorMax);
            Near(new Vector3(0, 0, 90), rect.localEulerAngles);
            Near(new Vector3(2, 2, 1), rect.localScale);
            // Asking for the scale the object already has returns the shared Complete instance
            // instead of a new tween.
            Assert.Same(TerminableYieldInstruction.Complete, scale.Scale(new Vector2(2, 2), 1f)); // already there

            // A stash loaded while a fade runs wins over the fade.
            fade.Fade(0f, 1f);
            // The 1 s fade toward 0 is a quarter done when the stashes load.
            StandIn.RunFor(0.25f);
            // LoadStash stops the running fade and restores the stashed state. The next second of
            // running leaves alpha at 1, which shows the fade was stopped and not merely
            // overwritten once.
            foreach (AsyncBehaviour b in new AsyncBehaviour[] { fade, move, rotate, scale }) b.LoadStash();
            Assert.False(fade.Running);
            StandIn.RunFor(1f);
            Assert.Equal(1f, fade.GetComponent<CanvasGroup>().alpha);
            // Anchors return to the cached 0.1,0.1, and rotation and scale return to their
            // defaults.
            Near(new Vector2(0.1f, 0.1f), rect.anchorMin);
            Near(Vector3.zero, rect.localEulerAngles);
            Near(Vector3.one, rect.localScale);

            // Without cached anchors a stash loaded after a move goes back to the first origin.
            var free = new GameObject("Free", typeof(RectTransform));
            ((RectTransform)free.transform).anchorMin = ((RectTransform)free.transform).anchorMax = new Vector2(0.2f, 0.2f);
            // This object has no cached anchors, so its stash holds the anchors it had at
            // SaveStash, 0.2,0.2, and LoadStash right after Move restores them.
            move = free.AddComponent<AsyncRectMoveBehaviour>();
            move.SaveStash();
            move.Move(new Vector2(0.5f, 0f));
            move.LoadStash();
            Near(new Vector2(0.2f, 0.2f), ((RectTransform)free.transform).anchorMin);
        }

        // ---------------- LeanTween rules ----------------

        [Fact]
        public void EasesEndExactlyAndDelaysHoldTheStart()
        {
            // Four 1 s tweens from 0 to 1, one per ease, all on one object.
            var go = new GameObject("Eased");
            var mid = new Dictionary<LeanTweenType, float>();
            var end = new Dictionary<LeanTweenType, float>();
            foreach (var ease in new[] { LeanTweenType.linear, LeanTweenType.easeInQuad, LeanTweenType.easeOutQuad, LeanTweenType.easeInOutQuad })
            {
                // The foreach variable is a new variable on each iteration, so each lambda writes
                // under its own ease key.
                LeanTween.value(go, x => end[ease] = x, 0f, 1f, 1f).setEase(ease);
            }
            StandIn.RunFor(0.5f);
            // Copies the values reached at 0.5 s before the tweens finish.
            foreach (var kv in end) mid[kv.Key] = kv.Value;
            StandIn.RunFor(0.55f);
            // At t = 0.5: linear gives 0.5, easeInQuad gives 0.25, easeOutQuad gives 1-0.25 =
            // 0.75, and easeInOutQuad gives 0.5; two decimal places allow for frame timing.
            Assert.Equal(0.5f, mid[LeanTweenType.linear], 2);
            Assert.Equal(0.25f, mid[LeanTweenType.easeInQuad], 2);
            Assert.Equal(0.75f, mid[LeanTweenType.easeOutQuad], 2);
            Assert.Equal(0.5f, mid[LeanTweenType.easeInOutQuad], 2);
            // Every ease lands exactly on 1 at its end.
            Assert.All(end.Values, v => Assert.Equal(1f, v));

            // A delayed tween is tweening from creation, leaves its target alone during the delay,
            // and reads a transform's start when the delay ends; a Vector2 move keeps z.
            go.transform.localPosition = new Vector3(1, 0, 5);
            int updates = 0;
            // The delay is 0.5 s and the move 0.5 s, so the move runs from 0.5 s to 1.0 s; the
            // update counter detects any write during the delay.
            var moveDesc = LeanTween.move(go, new Vector2(3, 0), 0.5f).setDelay(0.5f).setOnUpdate((float _) => updates++);
            Assert.True(LeanTween.isTweening(moveDesc.id));
            StandIn.RunFor(0.25f);
            go.transform.localPosition = new Vector3(2, 0, 5);
            // The total is 0.45 s, still inside the delay, so no update has run even though the
            // position changed at 0.25 s.
            StandIn.RunFor(0.2f);
            Assert.Equal(0, updates);
            Assert.True(LeanTween.isTweening(moveDesc.id));
            // At 0.75 s the move is 0.25 s into its 0.5 s run from x = 2 to 3, about 2.5; a start
            // read at creation would have begun from 1.
            StandIn.RunFor(0.3f);
            Assert.InRange(go.transform.localPosition.x, 2.2f, 2.8f);   // from 2, not from 1
            // The total is 1.05 s, past the 1.0 s end.
            StandIn.RunFor(0.3f);
            Assert.False(LeanTween.isTweening(moveDesc.id));
            // The Vector2 target sets x and y, and z keeps its 5.
            Assert.Equal(new Vector3(3, 0, 5), go.transform.localPosition);

            // Twelve-fps tweens show a new value only every 1/12 s.
            var shown = new HashSet<float>();
            // A twelve-fps value steps every 1/12 s, so 1.05 s shows about 12 distinct values, one
            // more if the starting value is also written, and the last is 1.
            LeanTween.value(go, x => shown.Add(x), 0f, 1f, 1f).setUseTwelveFps(true);
            StandIn.RunFor(1.05f);
            Assert.InRange(shown.Count, 12, 13);
            Assert.Contains(1f, shown);
        }

        [Fact]
        public void CancelCallsOnCompleteOnlyWhenAsked()
        {
            var go = new GameObject("Cancelled");
            var log = new List<string>();
            float v = 0f;
            // a records its value, b has no update callback, and c is a 5 s canvas fade; each logs
            // its own onComplete.
            var a = LeanTween.value(go, x => v = x, 0f, 1f, 1f).setOnComplete(() => log.Add("a"));
            var b = LeanTween.value(go, 0f, 1f, 1f).setOnComplete(() => log.Add("b"));
            var c = LeanTween.alphaCanvas(go.AddComponent<CanvasGroup>(), 0f, 5f).setOnComplete(() => log.Add("c"));
            StandIn.RunFor(0.25f);

            // Passing true runs onComplete inside the cancel call.
            LeanTween.cancel(a.id, true);
            Assert.Equal(new[] { "a" }, log);            // at once, inside the call
            float frozen = v;
            // The plain Cancel stops b without running its onComplete.
            b.Cancel();
            ((LTDescr)null).Cancel(true);                  // never started: ignored
            // A further second logs nothing, so cancelled tweens never complete naturally later,
            // and v stays where the cancel froze it.
            StandIn.RunFor(1f);
            Assert.Equal(new[] { "a" }, log);
            Assert.Equal(frozen, v);
            Assert.False(LeanTween.isTweening(a.id) || LeanTween.isTweening(b.id));

            // Cancelling by GameObject stops c without running its onComplete.
            LeanTween.cancel(go);                          // by object, as GlobalButtons does
            Assert.False(LeanTween.isTweening(c.id));
            // c is no longer tweening, so cancelling it again with true runs nothing.
            LeanTween.cancel(c.id, true);                  // already gone: nothing runs twice
            Assert.Equal(new[] { "a" }, log);
        }

        [Fact]
        public void AtTimeScaleZeroOnlyEstimatedOrUnscaledTweensMove()
        {
            var go = new GameObject("Paused");
            float scaled = 0f, estimated = 0f, unscaled = 0f;
            // Three 0.5 s tweens that differ only in how they read time.
            LeanTween.value(go, x => scaled = x, 0f, 1f, 0.5f);
            LeanTween.value(go, x => estimated = x, 0f, 1f, 0.5f).setUseEstimatedTime(true);
            LeanTween.value(go, x => unscaled = x, 0f, 1f, 0.5f).setIgnoreTimeScale(true);
            // With timeScale at 0, only the estimated-time and ignore-time-scale tweens advance
            // during 0.6 s of simulated frames.
            Time.timeScale = 0f;
            StandIn.RunFor(0.6f);
            Assert.Equal(0f, scaled);
            Assert.Equal(1f, estimated);
            Assert.Equal(1f, unscaled);
            // Once timeScale is back at 1, the scaled tween runs its full 0.5 s within the next
            // 0.6 s.
            Time.timeScale = 1f;
            StandIn.RunFor(0.6f);
            Assert.Equal(1f, scaled);
        }

        // ---------------- J13: music ----------------

        [Fact]
        public void ConductorCrossfadesBetweenTracksAndStopsAll()
        {
            // Two 60 s tracks under a conductor named "BGM".
            Load(() => MakeConductor("BGM", ("Ambience", 60000), ("MainThemeInitial", 60000)));
            Conductor bgm = Conductor.GetByName("BGM");
            Assert.NotNull(bgm);
            // An unknown name returns null instead of throwing.
            Assert.Null(Conductor.GetByName("Nope"));
            var log = new List<string>();

            // The transition starts the target at once at volume 0 and raises it to 1 over 0.5 s.
            bgm.TransitionTo("Ambience", 0.5f, onComplete: () => log.Add("ambience"));
            Assert.True(Track("Ambience").isPlaying);
            Assert.Equal(0f, Track("Ambience").volume);
            StandIn.RunFor(0.6f);
            Assert.Equal(new[] { "ambience" }, log);
            Assert.Equal(1f, Track("Ambience").volume);

            // A 1 s crossfade; halfway through, both tracks play at middle volumes.
            var t = bgm.TransitionTo("MainThemeInitial", 1f, onComplete: () => log.Add("theme"));
            StandIn.RunFor(0.5f);
            Assert.False(t.IsComplete);
            Assert.True(Track("Ambience").isPlaying && Track("MainThemeInitial").isPlaying);
            Assert.InRange(Track("Ambience").volume, 0.05f, 0.95f);
            Assert.InRange(Track("MainThemeInitial").volume, 0.05f, 0.95f);
            // At 1.1 s the old track has stopped and the new one is the live component at full
            // volume.
            StandIn.RunFor(0.6f);
            Assert.True(t.IsComplete);
            Assert.False(Track("Ambience").isPlaying);
            Assert.Equal(1f, Track("MainThemeInitial").volume);
            Assert.Equal("MainThemeInitial", bgm.PlayingComponentName);
            Assert.Same(Track("MainThemeInitial"), bgm.LiveComponent);

            // Stops every track over 0.5 s; afterwards CurrentSamplePosition reports -1 because
            // nothing is playing.
            bgm.StopAll(0.5f, onComplete: () => log.Add("stopped"));
            StandIn.RunFor(0.6f);
            Assert.Equal(new[] { "ambience", "theme", "stopped" }, log);
            Assert.False(Track("MainThemeInitial").isPlaying);
            Assert.Equal(-1, bgm.CurrentSamplePosition);
            // With nothing playing, StopAll runs onComplete inside the call, so log[3] is set
            // without any time passing.
            bgm.StopAll(1f, onComplete: () => log.Add("nothing to stop"));
            Assert.Equal("nothing to stop", log[3]);

            // A port without a clip answers; a renamed port or conductor leaves no entry when destroyed.
            var mute = new GameObject("Mute");
            // An AudioSource with no clip.
            mute.AddComponent<AudioSource>();
            var mutePort = mute.AddComponent<AudioSourceProxyPort>();
            // After one step, the port reports a play position of 0 for a source with no clip.
            StandIn.Step();
            Assert.Equal(0, mutePort.TotalPlaySamplePosition);
            // Both names change before destruction; the lookups by the old names then return null,
            // so no registry entry outlives its object.
            mute.name = "Renamed";
            bgm.name = "RenamedBGM";
            UnityEngine.Object.DestroyImmediate(mute);
            UnityEngine.Object.DestroyImmediate(bgm.gameObject);
            Assert.Null(AudioSourceProxyPort.GetByName("Mute"));
            Assert.Null(Conductor.GetByName("BGM"));
            Assert.Null(ConductorProxyPort.GetByName("BGM"));
        }

        [Fact]
        public void SubtracksStartAtTheLivePositionOtherTracksWhereAsked()
        {
            // 60 s tracks plus a 1.5 s looping subtrack.
            Load(() => MakeConductor("BGM", ("MainThemeInitial", 60000), ("maintheme_Loop", 1500), ("Ambience", 60000), ("Rain", 60000)));
            Conductor bgm = Conductor.GetByName("BGM");
            bgm.TransitionTo("MainThemeInitial", 0f);
            // At 1000 Hz, 2 s is about 2000 samples, hence the 1900–2100 range.
            StandIn.RunFor(2f);
            int live = Track("MainThemeInitial").timeSamples;
            Assert.InRange(live, 1900, 2100);

            // Same first six letters, any case: the live position, wrapped into the shorter clip
            // (the looper plays on from it).
            bgm.TransitionTo("maintheme_Loop", 1f, timeSamples: 0);
            Assert.Equal(live % 1500, Track("maintheme_Loop").timeSamples);

            // A transition during a running one first forces that one to its end.
            bgm.TransitionTo("Ambience", 0f, timeSamples: 300);
            Assert.False(Track("MainThemeInitial").isPlaying || Track("maintheme_Loop").isPlaying);
            Assert.Equal(300, Track("Ambience").timeSamples);
            Assert.Equal(1f, Track("Ambience").volume);

            // Another piece starts where the caller asks (null: the beginning).
            bgm.TransitionTo("MainThemeInitial", 0f, timeSamples: null);
            Assert.Equal(0, Track("MainThemeInitial").timeSamples);
            StandIn.RunFor(0.5f);

            // A self-transition keeps its position and completes at once.
            int pos = Track("MainThemeInitial").timeSamples;
            bool done = false;
            Assert.True(bgm.TransitionTo("MainThemeInitial", 1f, onComplete: () => done = true).IsComplete);
            Assert.True(done);
            Assert.Equal(pos, Track("MainThemeInitial").timeSamples);

            // A live name shorter than six letters compares whole.
            bgm.TransitionTo("Rain", 0f);
            bgm.TransitionTo("Ambience", 0f);
            Assert.True(Track("Ambience").isPlaying);
        }

        [Fact]
        public void ConductorPlayAndConductorStopRunInABlockThroughTheProxies()
        {
            // Assigned inside the build delegate during Load.
            Block block = null;
            ConductorPlay play = null;
            ConductorStop stop = null;
            // The flowchart's scene loads before the music's, so the plugs find their ports later.
            Load(() =>
            {
                var fc = new GameObject("Flowchart");
                fc.AddComponent<Flowchart>();
                block = fc.AddComponent<Block>();
                // The name override targets the "MainThemeInitial" track, and the plug object's
                // name "BGM" matches the conductor's name.
                var musicPlug = new GameObject("ThemePlug").AddComponent<AudioSourceProxyPlug>();
                StandIn.SetField(musicPlug, "nameOverride", "MainThemeInitial");
                var conductorPlug = new GameObject("BGM").AddComponent<ConductorProxyPlug>();
                play = fc.AddComponent<ConductorPlay>();
                play.audioSourcePlug = musicPlug;
                play.waitUntilFinished = true;
                // The fade durations are 0.25 s for the play and 0.5 s for the stop, and both
                // commands wait for their fades.
                play._duration = new FloatData(0.25f);
                stop = fc.AddComponent<ConductorStop>();
                stop.conductor = conductorPlug;
                stop.waitUntilFinished = true;
                stop._duration = new FloatData(0.5f);
                StandIn.SetField(block, "blockName", "Music");
                // The block runs play, then stop.
                StandIn.SetField(block, "commandList", new List<Command> { play, stop });
            });
            // The music scene has not loaded yet, so play has no conductor.
            Assert.Null(play.ConductorForSource);
            // Additive keeps the flowchart's scene loaded beside the music's.
            Load(() => MakeConductor("BGM", ("Ambience", 60000), ("MainThemeInitial", 60000)), UnityEngine.SceneManagement.LoadSceneMode.Additive);
            // After one step, both plugs resolve the ports that just registered.
            StandIn.Step();
            Assert.Same(Conductor.GetByName("BGM"), play.ConductorForSource);
            Assert.Same(Conductor.GetByName("BGM"), stop.conductor.Conductor);

            block.GetFlowchart().ExecuteBlock("Music");
            // At 0.2 s the 0.25 s fade-in is still running, so play is the active command.
            StandIn.RunFor(0.2f);
            Assert.Same(play, block.ActiveCommand);            // the set 0.25 s fade
            Assert.True(Track("MainThemeInitial").isPlaying);
            // At 0.4 s stop is about 0.15 s into its 0.5 s fade-out, so the volume sits between
            // 0.5 and 0.99.
            StandIn.RunFor(0.2f);
            Assert.Same(stop, block.ActiveCommand);
            Assert.InRange(Track("MainThemeInitial").volume, 0.5f, 0.99f);   // fading out
            Assert.True(StandIn.RunUntil(() => !block.IsExecuting(), 1f));
            Assert.False(Track("MainThemeInitial").isPlaying);
        }

        [Fact]
        public void SamplePreciseLooperLoopsBetweenItsSamplePositions()
        {
            Load(() =>
            {
                // A 4 s clip whose loop runs from sample 1000 to sample 3000.
                var go = new GameObject("Drone");
                var source = go.AddComponent<AudioSource>();
                source.playOnAwake = false;
                source.clip = AudioClip.Create("Drone", 4000, 1, 1000, false);
                var looper = go.AddComponent<SamplePreciseLooper>();
                StandIn.SetField(looper, "loopStartInSamples", 1000);
                StandIn.SetField(looper, "loopEndInSamples", 3000);
                go.AddComponent<AudioSourceProxyPort>();

                // A 2 s clip with a loop start of 500 and no loop end.
                var tail = new GameObject("DroneTail");
                source = tail.AddComponent<AudioSource>();
                source.playOnAwake = false;
                source.clip = AudioClip.Create("DroneTail", 2000, 1, 1000, false);
                StandIn.SetField(tail.AddComponent<SamplePreciseLooper>(), "loopStartInSamples", 500);
                tail.AddComponent<AudioSourceProxyPort>();
            });
            var port = AudioSourceProxyPort.GetByName("Drone");
            port.Play();
            int max = 0, last = 0, wrappedTo = -1;
            // Steps through 4.5 s at 60 frames per second, recording the highest position and the
            // position after any backward jump.
            for (float t = 0; t < 4.5f; t += 1f / 60f)
            {
                StandIn.Step();
                max = Math.Max(max, port.TimeSamples);
                if (port.TimeSamples < last) wrappedTo = port.TimeSamples;
                last = port.TimeSamples;
            }
            Assert.True(port.IsPlaying);
            // The first pass reaches 3000 at 3 s and wraps to 1000; a second pass would reach 3000
            // only at 5 s, so the loop count is 1.
            Assert.InRange(max, 2980, 3020);
            Assert.InRange(wrappedTo, 1000, 1020);
            Assert.Equal(1, port.LoopCount);

            // No loop end: it wraps to the loop start when the clip runs out.
            var tailPort = AudioSourceProxyPort.GetByName("DroneTail");
            tailPort.Play();
            // The clip ends at 2 s and wraps to 500; half a second later the position is about
            // 1000.
            StandIn.RunFor(2.5f);
            Assert.True(tailPort.IsPlaying);
            Assert.InRange(tailPort.TimeSamples, 950, 1050);
            // Once stopped, the source stays stopped; the looper does not restart it.
            tailPort.Stop();
            StandIn.RunFor(0.5f);
            Assert.False(tailPort.IsPlaying);
        }
    }
}
