/*
 * Tests five minigames by building each game's scene in code (GameObjects, PlayMaker FSMs, Fungus
 * blocks, animator controllers, Koreographer tracks) and then calling the game scripts directly
 * while the test performs what the FSM actions would. Each Build helper returns a small holder
 * class with the pieces the assertions read, and activates the game's root only after every field
 * is wired, so the components' Awake and OnEnable run against a complete setup. Time moves through
 * StandIn's Step, RunFor and RunUntil; RunUntil is given a time budget and its result is asserted.
 * Count and Act are the shared probes: Count records state entries and can run the state's work,
 * Act holds a flowchart block for some frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fungus;
using HutongGames.PlayMaker;
using NorlaNia.BabyMon;
using NorlaNia.GleeClub;
using SonicBloom.Koreo;
using SonicBloom.Koreo.Players;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static NorlaNia.Tests.TestScenes;

namespace NorlaNia.Tests
{
    /// <summary>
    /// Issue 13: the minigames (J45-J50). The games' FSMs, flowcharts and animator controllers are scene assets,
    /// so each test builds them in code and plays the FSM's part (the calls its actions make).
    /// </summary>
    public class ArcadeGameTests : StandInTest
    {
        // ---------------- shared helpers ----------------

        class Host : MonoBehaviour { }

        /// <summary>An FSM action that counts its entries, plays the state's part if given one and finishes (so FINISHED leads back).</summary>
        class Count : FsmStateAction
        {
            /// <summary>
            /// n accumulates over the whole test; act, when set, does the state's work itself, as
            /// in the Hippie build, where entering Round2 resets the score and starts round 2.
            /// </summary>
            public int n; public Action act;
            /// <summary>
            /// Finish is called after act, so a FINISHED transition out of the state fires; that is
            /// how BabyMon's Hit state goes back to Play after each hit.
            /// </summary>
            public override void OnEnter() { n++; act?.Invoke(); Finish(); }
        }

        /// <summary>A block command that runs an action, holds the block for some frames, then continues.</summary>
        class Act : Command
        {
            public Action action;
            public int frames;
            /// <summary>
            /// With frames 0 or less the block continues straight after the action, so Hold(fc, 0,
            /// action) runs the action and moves on; a positive count leaves the block executing
            /// for Update to count down.
            /// </summary>
            public override void OnEnter() { action?.Invoke(); if (frames <= 0) Continue(); }
            /// <summary>
            /// Counts only while the command is executing; with frames = 3 the block continues on
            /// the third Update after OnEnter, which keeps the Home block running, and the phone
            /// locked, for those frames.
            /// </summary>
            void Update() { if (IsExecuting && frames > 0 && --frames == 0) Continue(); }
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps the new object's local position at zero
        /// under the parent; a null parent leaves it at the scene root.
        /// </summary>
        static GameObject Go(string name, Transform parent = null, params Type[] types)
        {
            var go = new GameObject(name, types);
            if (parent) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// The component is added before Set assigns the fields from the alternating name/value
        /// arguments; on an active object Unity runs Awake inside AddComponent, before those fields
        /// are set, which is why the builders work under inactive roots.
        /// </summary>
        static T Make<T>(GameObject go, params object[] kv) where T : Component
        {
            var c = go.AddComponent<T>();
            Set(c, kv);
            return c;
        }

        /// <summary>Idle, and a trigger that plays a short state then returns.</summary>
        static void TriggerState(AnimatorController c, string trigger, string state, params (string p, AnimatorControllerParameterType t)[] more)
        {
            c.AddParameter(trigger, AnimatorControllerParameterType.Trigger);
            foreach (var (p, t) in more) c.AddParameter(p, t);
            var idle = c.AddState("Idle");
            var s = c.AddState(state, 0.3f);
            // Idle leaves for the named state only while the trigger is set; for an If condition
            // the threshold (0 here) plays no part.
            idle.AddTransition(s).AddCondition(AnimatorConditionMode.If, 0, trigger);
            s.AddTransition(idle, true);
        }

        /// <summary>
        /// Reads layer 0 only; most callers Step first so the animator has taken the transition
        /// they check.
        /// </summary>
        static bool InState(Animator a, string s) => a.GetCurrentAnimatorStateInfo(0).IsName(s);

        /// <summary>"From EVENT To" or "State" strings, or (state, action) pairs; the first state named is the start state.</summary>
        static PlayMakerFSM Fsm(GameObject go, params object[] spec)
        {
            var fsm = go.AddComponent<PlayMakerFSM>();
            foreach (var o in spec)
            {
                // A (state, action) pair adds its state with that action; every call here lists
                // the pair before the strings that name the same state, because a string adds a
                // bare state when none exists yet.
                if (o is ValueTuple<string, FsmStateAction> sa) { fsm.Fsm.AddState(sa.Item1, sa.Item2); continue; }
                // Split on single spaces: "Play HIT_GHOST Hit" gives from Play, event HIT_GHOST,
                // to Hit, and a single word only makes sure the state exists, so names and events
                // here cannot contain spaces.
                var p = ((string)o).Split(' ');
                if (fsm.Fsm.GetState(p[0]) == null) fsm.Fsm.AddState(p[0]);
                if (p.Length == 1) continue;
                if (fsm.Fsm.GetState(p[2]) == null) fsm.Fsm.AddState(p[2]);
                fsm.Fsm.AddTransition(p[0], p[1], p[2]);
            }
            return fsm;
        }

        /// <summary>
        /// The texture gets the name, not the sprite; the pivot Vector2.one / 2 is the normalised
        /// centre (0.5, 0.5).
        /// </summary>
        static Sprite Spr(string n) => Sprite.Create(new Texture2D(4, 4) { name = n }, new Rect(0, 0, 4, 4), Vector2.one / 2);

        /// <summary>
        /// Mono at 1000 samples a second, so the default 0.2 s gives 200 samples; the cast
        /// truncates, so 0.0125 s would give 12.
        /// </summary>
        static AudioClip Clip(string n, float seconds = 0.2f) => AudioClip.Create(n, (int)(seconds * 1000), 1, 1000, false);

        /// <summary>
        /// Clones are matched by the "(Clone)" that Instantiate appends to names, which keeps the
        /// inactive archetypes and templates out of the callers' counts.
        /// </summary>
        static T[] Live<T>(string nameHas) where T : Component =>
            UnityEngine.Object.FindObjectsOfType<T>().Where(c => c.name.Contains(nameHas)).ToArray();

        // ---------------- J45 BabyMon ----------------

        static readonly Color Dark = new Color(0.1f, 0.1f, 0.3f), Mid = new Color(0.3f, 0.6f, 0.3f), Bright = Color.white;

        class BabyMon
        {
            public BabyMonMC mc; public PlayMakerFSM fsm; public Count hits; public Animator baby, light;
            public PlayMakerFSM nightLight, mobile, music; public GameObject ghost;
            /// <summary>
            /// Reads the ghostsRemaining variable that the build adds to the game FSM; the test
            /// asserts on it while the game code changes it.
            /// </summary>
            public int Remaining => fsm.FsmVariables.GetFsmInt("ghostsRemaining").Value;
        }

        /// <summary>
        /// speed goes to both minSpeed and maxSpeed of the one ghost archetype, so every ghost
        /// moves at exactly that speed, and speed 0 keeps a ghost in place.
        /// </summary>
        static BabyMon BuildBabyMon(Color ghostColor, float roundTime, float speed)
        {
            var b = new BabyMon();
            var root = Go("BabyMonGame");
            root.SetActive(false);
            var game = Go("GameFSM", root.transform);
            b.hits = new Count();
            // Only Hit carries an action, so hits.n counts HIT_GHOST events, that is ghosts that
            // reached the baby.
            b.fsm = Fsm(game, "Play", ("Hit", (FsmStateAction)b.hits), "Play HIT_GHOST Hit", "Hit FINISHED Play");
            b.fsm.FsmVariables.Add(new FsmInt("ghostsRemaining"));

            var baby = Go("Baby");
            // The Target tag and trigger collider are what a ghost meets when it reaches the baby;
            // the first test expects exactly one HIT_GHOST when a fast ghost gets there.
            baby.tag = "Target";
            baby.AddComponent<BoxCollider2D>().isTrigger = true;
            b.baby = Anim(Go("BabySprite", baby.transform), c => TriggerState(c, "GetWorse", "Worse"));

            // The three effect buttons, each with its own FSM: PRESS lights it, RESET (from anywhere) clears it.
            var buttons = new List<GameObject>();
            PlayMakerFSM Button(string n)
            {
                var bgo = Go(n);
                // Buttons are collected in creation order (night light, mobile, music) and handed
                // to BabyMonButtonControl in that order.
                buttons.Add(bgo);
                var f = Fsm(Go("FSM", bgo.transform), "Off PRESS On", "On RESET Off");
                f.Fsm.AddGlobalTransition("RESET", "Off");
                return f;
            }
            b.nightLight = Button("Button-NightLight"); b.mobile = Button("Button-Mobile"); b.music = Button("Button-Music");
            var control = Make<BabyMonButtonControl>(Go("Buttons"), "buttons", buttons.ToArray());

            // Each effect animator has only the Active bool, which the game turns on for the
            // effect in use and off when a round starts.
            Animator Effect(string n) => Anim(Go(n), c => c.AddParameter("Active", AnimatorControllerParameterType.Bool));
            b.light = Effect("LightEffect");
            // Plus is a 1 by 1 box at (5, 0) and Minus a default box at (-20, 20), far apart, so
            // the two areas do not overlap.
            var plus = Go("SpawnPlus"); plus.transform.position = new Vector3(5, 0, 0);
            var plusBox = plus.AddComponent<BoxCollider2D>(); plusBox.size = new Vector2(1, 1);
            var minus = Go("SpawnMinus"); minus.transform.position = new Vector3(-20, 20, 0);
            var minusBox = minus.AddComponent<BoxCollider2D>();

            // Three reveal colours paired with gradient points 0, 0.3 and 0.7; brightness 0 lies
            // on Dark, 0.4 is read as Mid in the second test, and brightness past 0.7 counts as
            // the Bright effect.
            b.mc = Make<BabyMonMC>(root, "revealColors", new[] { Dark, Mid, Bright }, "revealColorGradientPoints", new[] { 0f, 0.3f, 0.7f },
                "baby", baby, "roundTime", roundTime, "spawnPlusCollider", plusBox, "spawnMinusCollider", minusBox,
                "lightEffectAnimator", b.light, "musicEffectAnimator", Effect("MusicEffect"), "mobileEffectAnimator", Effect("MobileEffect"),
                "brightnessMask", Go("Mask", null, typeof(SpriteRenderer)), "brightnessMeterFill", Go("Meter", null, typeof(SpriteRenderer)),
                "buttonControl", control);

            // The ghost archetype (inactive, as a prefab): weak to Light, revealed under ghostColor.
            b.ghost = Go("Ghost");
            // Kept inactive so only its clones, which Ghosts finds by "Clone", take part in the
            // game.
            b.ghost.SetActive(false);
            b.ghost.AddComponent<SpriteRenderer>();
            b.ghost.AddComponent<AudioSource>();
            b.ghost.AddComponent<PolygonCollider2D>().isTrigger = true;
            b.ghost.AddComponent<Rigidbody2D>().isKinematic = true;
            // Die leads through Dying to DONE without further parameters; TakingDamage is the bool
            // that Hurt reads.
            Anim(b.ghost, c =>
            {
                c.AddParameter("TakingDamage", AnimatorControllerParameterType.Bool);
                c.AddParameter("Die", AnimatorControllerParameterType.Trigger);
                var fly = c.AddState("Float");
                var dying = c.AddState("Dying", 0.2f);
                var done = c.AddState("DONE");
                fly.AddTransition(dying).AddCondition(AnimatorConditionMode.If, 0, "Die");
                dying.AddTransition(done, true);
            });
            Make<BabyMonGhostMovement>(b.ghost, "target", baby, "effectWeakAgainst", "Light", "revealColor", ghostColor, "baseHealth", 1f,
                "minSpeed", speed, "maxSpeed", speed, "stunTime", 0.5f, "deathNoise", Clip("Death"), "masterOfCeremonies", b.mc);
            // Assigned while the root is still inactive, so BabyMonMC wakes with the archetype
            // already in place.
            Set(b.mc, "ghostArchetypes", new[] { b.ghost });
            root.SetActive(true);
            // One frame so Start and a first Update have run before the test acts.
            StandIn.Step();
            return b;
        }

        static BabyMonGhostMovement[] Ghosts() => Live<BabyMonGhostMovement>("Clone");

        static bool Hurt(BabyMonGhostMovement g) => g.GetComponent<Animator>().GetBool("TakingDamage");

        [Fact]
        public void BabyMonRoundsSpawnGhostsThatLightKillsInTheDarkAndThatHitTheBaby()
        {
            // roundTime 0.3 and speed 0.5 make the first round's ghosts slow enough to die before
            // they reach the baby.
            var b = BuildBabyMon(Dark, 0.3f, 0.5f);
            for (int i = 0; i < 5; i++) b.mc.doEffect("BrightUpEffect");
            b.mc.doEffect("BrightDownEffect");
            Assert.Equal(0.4f, b.mc.Brightness, 4);

            // Two ghosts; Remaining is 2 at once, before any ghost has spawned.
            b.mc.startNewRound(2, 1f);
            Assert.Equal(2, b.Remaining);
            StandIn.RunFor(0.2f);
            Assert.InRange(b.mc.Brightness, 0.28f, 0.32f); // falls 0.5 a second in the dark
            // Brightness reaches 0 well inside the 2 s budget: 0.4 falling at 0.5 a second takes
            // 0.8 s.
            Assert.True(StandIn.RunUntil(() => Ghosts().Length == 2 && b.mc.Brightness == 0f, 2));
            // No effect is active yet, so neither ghost is taking damage.
            Assert.All(Ghosts(), g => Assert.False(Hurt(g)));

            // The night-light button's FSM lights it and calls the effect; the other buttons are reset.
            b.music.SendEvent("PRESS");
            b.nightLight.SendEvent("PRESS");
            b.mc.doEffect("LightEffect");
            Assert.Equal("On", b.nightLight.ActiveStateName);
            Assert.Equal("Off", b.music.ActiveStateName);
            // ghostColor is Dark and brightness is 0, so the ghosts are revealed and Light, their
            // weakness, hurts both at once.
            Assert.True(b.light.GetBool("Active"));
            Assert.All(Ghosts(), g => Assert.True(Hurt(g)));
            Assert.True(StandIn.RunUntil(() => b.Remaining == 0, 3));
            // After Remaining reaches 0 this frame lets the dead clones go; no HIT_GHOST came, so
            // hits.n stays 0 and the baby stays Idle.
            StandIn.Step();
            Assert.Empty(Ghosts());
            Assert.Equal(0, b.hits.n);
            Assert.True(InState(b.baby, "Idle"));

            // Next round: the room is reset, a fast ghost reaches the baby.
            b.mc.startNewRound(1, 40f);
            // Starting a round turns the light effect off and sends the night-light button FSM
            // back to Off.
            Assert.False(b.light.GetBool("Active"));
            Assert.Equal("Off", b.nightLight.ActiveStateName);
            Assert.True(StandIn.RunUntil(() => b.Remaining == 0, 3));
            // Exactly one HIT_GHOST: the single fast ghost reached the baby, and that also brought
            // Remaining to 0.
            Assert.Equal(1, b.hits.n);
            StandIn.Step();
            // The Step lets the baby animator take the GetWorse transition into Worse.
            Assert.True(InState(b.baby, "Worse"));
            Assert.Empty(Ghosts());
        }

        [Fact]
        public void BabyMonGhostIsHurtOnlyWhenRevealedAndWeakAndHealsOtherwise()
        {
            // Colours match by their printed form: 0.3002 prints as 0.300.
            var b = BuildBabyMon(new Color(0.3002f, 0.6f, 0.3f), 0.1f, 0f);
            // The build gave speed 0, so this ghost never moves and cannot reach the baby during
            // the test.
            b.mc.startNewRound(1, 1f);
            Assert.True(StandIn.RunUntil(() => Ghosts().Length == 1, 1));
            var g = Ghosts()[0];
            b.mc.doEffect("LightEffect");           // dark: not revealed
            Assert.False(Hurt(g));
            for (int i = 0; i < 4; i++) b.mc.doEffect("BrightUpEffect");
            StandIn.Step();                          // the reveal colour follows brightness in Update
            b.mc.doEffect("MusicEffect");           // revealed, but not weak to music
            Assert.False(Hurt(g));
            b.mc.doEffect("LightEffect");
            Assert.True(Hurt(g));
            // Three 0.6 s windows follow: damage under Light, healing after MobileEffect, then
            // Light again; only continued Light within the further 1.5 s kills the ghost.
            StandIn.RunFor(0.6f);
            b.mc.doEffect("MobileEffect");          // stops the damage: health comes back
            StandIn.RunFor(0.6f);
            b.mc.doEffect("LightEffect");
            StandIn.RunFor(0.6f);
            Assert.Equal(1, b.Remaining);           // 0.6 s of damage after healing is not enough
            Assert.True(StandIn.RunUntil(() => b.Remaining == 0, 1.5f));

            // Brightness past the last gradient point is the "Bright" effect: all effects and buttons off.
            b.nightLight.SendEvent("PRESS");
            for (int i = 0; i < 4; i++) b.mc.doEffect("BrightUpEffect");
            Assert.False(b.light.GetBool("Active"));
            Assert.Equal("Off", b.nightLight.ActiveStateName);

            // A ghost spawning while its colour and weakness are already chosen is hurt at once.
            b.mc.startNewRound(1, 1f);
            for (int i = 0; i < 5; i++) b.mc.doEffect("BrightUpEffect");
            for (int i = 0; i < 6; i++) b.mc.doEffect("BrightDownEffect"); // 0.4: Mid
            // Light is chosen before the ghost exists, with brightness at Mid, the ghost's colour,
            // so the spawn itself has to apply the damage.
            b.mc.doEffect("LightEffect");
            Assert.True(StandIn.RunUntil(() => Ghosts().Length == 1, 1));
            Assert.True(Hurt(Ghosts()[0]));
        }

        // ---------------- J46 Instagram ----------------

        class Insta
        {
            public InstagramGameHelper helper; public InstagramLizzie lizzie; public InstagramScreen screen; public NorlaNiaDataStore store;
            public InstagramRow[] rows = new InstagramRow[2]; public Count[] stops = new Count[2]; public Transform[] strips = new Transform[2];
            public SpriteRenderer[][] renderers = new SpriteRenderer[2][]; public Sprite[] sprites; public Sprite aidenStone;

            /// <summary>
            /// Only active renderers count; a sprite's index in sprites is cast straight to
            /// InstaPhoto, and a sprite not in sprites, such as aidenStone, gives (InstaPhoto)(-1).
            /// </summary>
            public InstaPhoto[] Shown(int row) => renderers[row].Where(r => r.gameObject.activeSelf)
                .Select(r => (InstaPhoto)Array.IndexOf(sprites, r.sprite)).ToArray();
        }

        /// <summary>
        /// Eleven values, 0 to 10, one per sprite in sprites.
        /// </summary>
        static readonly InstaPhoto[] AllPhotos = Enumerable.Range(0, 11).Select(k => (InstaPhoto)k).ToArray();

        static Insta BuildInstagram()
        {
            // Tagged MainCamera so Camera.main finds it; orthographic at z = -10 looking at the
            // rows on z = 0.
            var cam = Go("Main Camera").AddComponent<Camera>();
            cam.tag = "MainCamera";
            cam.orthographic = true;
            cam.transform.position = new Vector3(0, 0, -10);
            // A SaveDepot is initialised before the data store that the rows read found photos
            // from.
            Go("Platform").AddComponent<ZalnoFen.Serialization.SaveDepot>().Initialize(Application.persistentDataPath);
            var i = new Insta { store = Go("DataStore").AddComponent<NorlaNiaDataStore>(), aidenStone = Spr("AidenStone") };
            // Enum.GetNames lists names in value order; dropping the first leaves sprites[k] for
            // the k-th name after it, which Shown reads back as (InstaPhoto)k.
            i.sprites = Enum.GetNames(typeof(InstaPhoto)).Skip(1).Select(Spr).ToArray();

            var game = Go("InstagramGame");
            game.SetActive(false);
            // The test later checks that InitializeScreen stores the chosen screen's GameObject in
            // this variable.
            game.AddComponent<PlayMakerFSM>().FsmVariables.Add(new FsmGameObject("selectedScreenGO"));
            var screenGo = Go("Screen-2Rows");
            // Hidden until Lizzie's PresentComplete shows it.
            screenGo.SetActive(false);
            for (int r = 0; r < 2; r++)
            {
                var row = Go("Row" + r, screenGo.transform, typeof(Rigidbody2D), typeof(BoxCollider2D));
                // Rows sit at y = 1.5 and -1.5 with 9 by 2 boxes, so a click at one row's position
                // cannot hit the other.
                row.transform.localPosition = new Vector3(0, r == 0 ? 1.5f : -1.5f, 0);
                row.GetComponent<Rigidbody2D>().isKinematic = true;
                row.GetComponent<BoxCollider2D>().size = new Vector2(9, 2);
                // The row FSM spins the strip; STOP (sent by the row) stops it.
                i.stops[r] = new Count();
                // Rows start in Spin; the global STOP takes either state to Stopped, whose Count
                // tells how often the row stopped.
                var fsm = Fsm(row, "Spin", ("Stopped", (FsmStateAction)i.stops[r]));
                fsm.Fsm.AddGlobalTransition("STOP", "Stopped");
                var strip = Go("Picture", row.transform);
                i.strips[r] = strip.transform;
                i.renderers[r] = Enumerable.Range(0, 4).Select(k => Go("Photo" + k, strip.transform).AddComponent<SpriteRenderer>()).ToArray();
                // rowIndex is 0 and 2 and panelWidth is 3; with three photos the target sits at -3
                // * 3 = -9, as the first Instagram test checks.
                i.rows[r] = Make<InstagramRow>(row, "dataStore", i.store, "spriteMask", row.AddComponent<SpriteMask>(),
                    "sortingGroup", strip.AddComponent<SortingGroup>(), "rowIndex", r * 2, "photoRenderers", i.renderers[r],
                    "photoSprites", i.sprites.ToArray(), "wraparoundRenderer", Go("Wrap", strip.transform).AddComponent<SpriteRenderer>(),
                    "aidenDefaultSprite", i.sprites[0], "aidenSpecialSprite", i.aidenStone, "targetTransform", Go("Target", row.transform).transform,
                    "panelWidth", 3f, "audioSource", row.AddComponent<AudioSource>(), "tapSound", Clip("Tap"));
            }
            i.screen = Make<InstagramScreen>(screenGo, "rows", i.rows);
            // InitializeScreen(2, …) picks index 2, the two-row screen; indices 0 and 1 stay null.
            i.helper = Make<InstagramGameHelper>(game, "screens", new InstagramScreen[] { null, null, i.screen });
            i.lizzie = Make<InstagramLizzie>(Go("Lizzie"), "gameHelper", i.helper);
            // Set only after Lizzie exists, because Lizzie is itself made with the helper.
            Set(i.helper, "lizzie", i.lizzie);
            game.SetActive(true);
            StandIn.Step();
            return i;
        }

        /// <summary>The row FSM's spin has left the strip at x; the player clicks the row.</summary>
        static void StopRow(Insta i, int r, float x)
        {
            // The x values the tests use map to panels three units wide: -4 and -3.9 land on the
            // first photo, -7 on the second.
            i.strips[r].localPosition = new Vector3(x, 0, 0);
            StandIn.MouseWorld(i.rows[r].transform.position);
            StandIn.PressKey(KeyCode.Mouse0);
            // 0.05 s lets the row take the click, send STOP and record its landed photo.
            StandIn.RunFor(0.05f);
        }

        [Fact]
        public void InstagramRowsOfUnfoundPhotosStopOnClickAndMatchingRowsSucceed()
        {
            var i = BuildInstagram();
            // Two rows of three photos each.
            i.helper.InitializeScreen(2, 3);
            Assert.Same(i.screen.gameObject, i.helper.GetComponent<PlayMakerFSM>().FsmVariables.FindFsmGameObject("selectedScreenGO").Value);
            var photos = i.Shown(0);
            Assert.Equal(3, photos.Distinct().Count());
            // Both rows show the same photos in the same order, so landing both rows on one panel
            // can succeed.
            Assert.Equal(photos, i.Shown(1));
            Assert.Equal(-9f, i.rows[0].transform.Find("Target").localPosition.x);
            // Row 1's wraparound renderer holds the last of the three photos.
            Assert.Same(i.sprites[(int)photos[2]], i.rows[1].transform.Find("Picture/Wrap").GetComponent<SpriteRenderer>().sprite);

            i.lizzie.PresentComplete(); // the presentation's animation event shows the screen
            Assert.True(i.screen.gameObject.activeSelf);
            StandIn.Step();
            StopRow(i, 0, -4f);
            Assert.Equal(photos[0], i.rows[0].LandedOnPhoto);
            Assert.Equal("Stopped", i.rows[0].PlayMakerFSM.ActiveStateName);
            Assert.Equal("Spin", i.rows[1].PlayMakerFSM.ActiveStateName);
            // One landed row out of two is not yet complete.
            Assert.False(i.screen.Complete);
            StopRow(i, 1, -3.9f);
            Assert.True(i.screen.Complete);
            Assert.True(i.screen.Success);
            // SelectedName is the enum name of the photo both rows landed on.
            Assert.Equal(photos[0].ToString(), i.screen.SelectedName);

            // The FSM marks the photo found; a retry shows the same photos again, unlanded.
            i.helper.MarkPhotoFound(i.screen.Selected);
            i.helper.Reinitialize();
            Assert.False(i.screen.Complete);
            // The same three photos come back, and Complete is false again.
            Assert.Equal(photos, i.Shown(0));

            // Found photos are left out of later screens.
            var rest = AllPhotos.Where(p => p != photos[0]).ToArray();
            foreach (var p in rest.Take(6)) i.helper.MarkPhotoFound(p);
            i.helper.InitializeScreen(2, 4);
            var left = rest.Skip(6);
            Assert.Equal(left.OrderBy(p => p), i.Shown(0).OrderBy(p => p));
        }

        [Fact]
        public void InstagramSucceedsOnlyWhenEveryRowLandsOnTheSamePhoto()
        {
            var i = BuildInstagram();
            i.helper.InitializeScreen(2, 4);
            i.lizzie.PresentComplete();
            StandIn.Step();
            var photos = i.Shown(0);
            StopRow(i, 0, -4f);                      // panel 1
            Assert.False(i.screen.Complete);
            Assert.Equal(InstaPhoto.None, i.screen.Selected);
            StopRow(i, 0, -7f);                      // a landed row ignores further clicks
            Assert.Equal(photos[0], i.rows[0].LandedOnPhoto);
            // The Stopped state was entered once, so the second click sent no further STOP.
            Assert.Equal(1, i.stops[0].n);
            StopRow(i, 1, -7f);                      // panel 2
            Assert.Equal(photos[1], i.rows[1].LandedOnPhoto);
            Assert.True(i.screen.Complete);
            Assert.False(i.screen.Success);
            // A failed screen selects None and reports an empty name.
            Assert.Equal(InstaPhoto.None, i.screen.Selected);
            Assert.Equal("", i.screen.SelectedName);

            // Aiden petrified: his stone sprite is shown and still reads as Aiden.
            i.store.MarkAidenPetrified();
            // Every photo but InstaPhoto 0 is found, so both rows can only show that one, whose
            // default sprite is sprites[0].
            foreach (var p in AllPhotos.Skip(1)) i.helper.MarkPhotoFound(p);
            i.helper.InitializeScreen(2, 4);
            Assert.Same(i.aidenStone, i.renderers[0][0].sprite);
            StopRow(i, 0, -4f);
            StopRow(i, 1, -4f);
            Assert.True(i.screen.Success);
            Assert.Equal("Aiden", i.screen.SelectedName);
        }

        // ---------------- J48 Hippie insects ----------------

        class Hippie
        {
            public HippieSpawnBehavior spawner; public PlayMakerFSM fsm; public Animator hippie; public HippieSwatter swatter;
            /// <summary>
            /// Reads and writes the FSM's score variable directly, standing in for the FSM's own
            /// score actions.
            /// </summary>
            public float Score { get => fsm.FsmVariables.FindFsmFloat("score").Value; set => fsm.FsmVariables.FindFsmFloat("score").Value = value; }
        }

        /// <summary>
        /// Turns (type, count) pairs into spawn parameters; an empty call gives an empty round.
        /// </summary>
        static HippieSpawnBehavior.HippieSpawnParameter[] Spawns(params (HippieSpawnBehavior.InsectType t, int n)[] s) =>
            s.Select(x => new HippieSpawnBehavior.HippieSpawnParameter { insectType = x.t, spawnCount = x.n }).ToArray();

        static Hippie BuildHippie()
        {
            var h = new Hippie();
            var game = Go("HippieGame");
            // The next-round state resets the score and starts round 2 on entering.
            h.fsm = Fsm(game, "Round1", ("Round2", (FsmStateAction)new Count { act = () => { h.Score = 0; h.spawner.StartRound(2); } }), "Round1 HIPPIE_NEXT_ROUND Round2");
            h.fsm.FsmVariables.Add(new FsmFloat("score"));
            var hippieRoot = Go("HippieRoot");
            h.hippie = Anim(Go("HippieSprite", hippieRoot.transform), c => TriggerState(c, "HIT", "Hit"));
            var hippie = Go("Hippie", hippieRoot.transform);
            hippie.tag = "GamePiece";
            hippie.AddComponent<BoxCollider2D>().isTrigger = true;
            var swat = Go("Swatter");
            // The swatter starts at (6, 0), away from the hippie and the spawn area; MoveTo brings
            // insects to it.
            swat.transform.position = new Vector3(6, 0, 0);
            swat.tag = "GamePiece";
            var circle = swat.AddComponent<CircleCollider2D>();
            circle.isTrigger = true;
            h.swatter = Make<HippieSwatter>(swat, "circleCollider", circle, "audioSource", swat.AddComponent<AudioSource>(),
                "drySlaps", new[] { Clip("Dry") }, "wetSlaps", new[] { Clip("Wet") });
            var zone = Go("Floor");
            // A 200-wide floor at y = -6 on the DestructionZone layer; the tests wait for dead
            // insects to fall off screen and be destroyed.
            zone.layer = LayerMask.NameToLayer("DestructionZone");
            zone.transform.position = new Vector3(0, -6, 0);
            zone.AddComponent<BoxCollider2D>().size = new Vector2(200, 2);
            var plus = Go("SpawnPlus");
            // Spawn plus sits at (-6, 4) with a default box; spawn minus is far away at (50, 50).
            plus.transform.position = new Vector3(-6, 4, 0);
            var plusBox = plus.AddComponent<BoxCollider2D>();
            var minusBox = Go("SpawnMinus").AddComponent<BoxCollider2D>();
            minusBox.transform.position = new Vector3(50, 50, 0);

            var spawnerGo = Go("Spawner");
            // Inactive until the spawner is wired, like the other roots.
            spawnerGo.SetActive(false);
            // The scene's templates: active under PhysicsSim/TemplateObjects, still (velocity 0) so the test moves them.
            var templates = Go("TemplateObjects", Go("PhysicsSim").transform);
            foreach (var n in new[] { "Fly", "Butterfly", "Wasp" })
            {
                var ins = Go(n, templates.transform);
                ins.tag = "Obstacle";
                ins.layer = LayerMask.NameToLayer("Obstacle");
                ins.AddComponent<Rigidbody2D>().isKinematic = true;
                ins.AddComponent<CircleCollider2D>().isTrigger = true;
                var sprite = Go("Sprite", ins.transform);
                sprite.AddComponent<SpriteRenderer>();
                Anim(sprite, c => TriggerState(c, "DIE", "Dead"));
                // Each insect reports its destruction to the spawner's GameObject.
                Make<DestructionTrigger>(ins, "destructionNotifier", spawnerGo);
                // hippieDamage 0.5 is what a fly reaching the hippie takes off the score: 0
                // becomes -0.5.
                Make<HippieInsectController>(ins, "velocity", 0f, "hippieDamage", 0.5f, "deathImpulseRange", new Vector2(1, 2), "gameFSM", game,
                    "spawnPlusCollider", plusBox, "spawnMinusCollider", minusBox, "targetGameObject", hippie, "spawnBucket", templates.transform,
                    "spawnClips", new AudioClip[0]);
            }
            // Round 1 spawns two flies and a butterfly, round 2 thirteen wasps, round 3 nothing.
            h.spawner = Make<HippieSpawnBehavior>(spawnerGo, "gameFSM", h.fsm,
                "round1Spawn", Spawns((HippieSpawnBehavior.InsectType.Fly, 2), (HippieSpawnBehavior.InsectType.Butterfly, 1)),
                "round2Spawn", Spawns((HippieSpawnBehavior.InsectType.Wasp, 13)), "round3Spawn", Spawns());
            spawnerGo.SetActive(true);
            StandIn.Step();
            return h;
        }

        /// <summary>
        /// Matching "Kind(Clone)" leaves out the templates, whose names have no "(Clone)".
        /// </summary>
        static GameObject[] Insects(string kind) => Live<HippieInsectController>(kind + "(Clone)").Select(c => c.gameObject).ToArray();

        /// <summary>
        /// One frame after the move so the overlapping triggers are noticed.
        /// </summary>
        static void MoveTo(GameObject o, GameObject to)
        {
            o.transform.position = to.transform.position;
            StandIn.Step();
        }

        [Fact]
        public void HippieRoundsSpawnInsectsThatTheSwatterKillsAndThatHurtTheHippie()
        {
            var h = BuildHippie();
            var swat = h.swatter.gameObject;
            var hippie = GameObject.Find("HippieRoot/Hippie");
            var achievements = new RecordingPlatform();
            // Achievements reported by the game are recorded on this platform for the AllBees
            // check.
            Social.Active = achievements;
            var machineGo = Go("StateMachine");
            machineGo.SetActive(false);
            var depot = machineGo.AddComponent<ZalnoFen.Serialization.SaveDepot>();
            depot.Initialize(Application.persistentDataPath);
            Make<NorlaNiaStateMachine>(machineGo, "saveDepot", depot).enabled = false; // only its Instance is used here
            machineGo.SetActive(true);
            h.spawner.StartRound(1);
            Assert.True(StandIn.RunUntil(() => Insects("Fly").Length == 2 && Insects("Butterfly").Length == 1, 21, 0.1f));

            // The FSM raises the score on kills; at 1 the spawner stops spawning and asks for the next round, whose
            // state starts round 2 at once.
            h.Score = 1f; // (set before the spawner's next Update, so round 1's second pass never starts)
            StandIn.Step();
            // Score 1 made the spawner send HIPPIE_NEXT_ROUND, and the FSM has entered Round2,
            // whose Count started round 2.
            Assert.Equal("Round2", h.fsm.ActiveStateName);
            Assert.True(StandIn.RunUntil(() => Insects("Wasp").Length == 1, 21, 0.1f));

            // A fly reaching the hippie hurts him, costs score and dies (one life).
            var fly = Insects("Fly")[0];
            MoveTo(fly, hippie);
            StandIn.Step();
            Assert.True(InState(h.hippie, "Hit"));
            Assert.Equal(-0.5f, h.Score);
            // Dead insects are retagged Special0, which tells a dying insect from a live one
            // tagged Obstacle.
            Assert.Equal("Special0", fly.tag);
            Assert.True(StandIn.RunUntil(() => fly == null, 5)); // falls off screen

            // Swatting the butterfly: it dies, falls off screen and a penalty wasp comes at once.
            h.swatter.SlapStart();
            var butterfly = Insects("Butterfly")[0];
            int wasps = Insects("Wasp").Length;
            MoveTo(butterfly, swat);
            Assert.Equal("Special0", butterfly.tag);
            // KilledThisSlap is static, shared by all swatters, and stays set until SlapDone
            // clears it.
            Assert.True(HippieSwatter.KilledThisSlap);
            h.swatter.SlapDone();
            Assert.False(HippieSwatter.KilledThisSlap);
            Assert.True(StandIn.RunUntil(() => butterfly == null, 5));
            Assert.Equal(wasps + 1, Insects("Wasp").Length);

            // Round 2's thirteen wasps (two of them paying the two owed) and the penalty one; the thirteenth unlocks
            // "AllBees". Round 1's schedule spawns no more.
            Assert.True(StandIn.RunUntil(() => Insects("Wasp").Length == 14, 21, 0.1f));
            Assert.Contains("AllBees:100", achievements.Reported);
            // One fly died on the hippie and none spawned after round 1, so one fly is left.
            Assert.Single(Insects("Fly"));
            h.spawner.StartRound(3); // an empty schedule waits, frame by frame
            StandIn.Step();
        }

        // Spawn times are drawn over the whole round, not on whole seconds.
        [Fact]
        public void HippieSpawnTimesFallBetweenWholeSeconds()
        {
            var h = BuildHippie();
            h.spawner.StartRound(2);
            float start = Time.time;
            var offsets = new List<float>();
            // Stops after twelve wasps or 21 s of game time, stepping 0.01 s so each spawn time is
            // known to within one step.
            for (int seen = 0; seen < 12 && Time.time - start < 21;)
            {
                StandIn.Step(0.01f);
                // The fraction of a second at which a new wasp appears: a spawn seen at 2.37 s
                // gives 0.37.
                if (Insects("Wasp").Length > seen) { seen = Insects("Wasp").Length; offsets.Add((Time.time - start) % 1f); }
            }
            // Spawns on whole seconds would give fractions near 0 or 1, so at least one fraction
            // must lie between 0.1 and 0.9.
            Assert.Contains(offsets, o => o > 0.1f && o < 0.9f);
        }

        // ---------------- J49 Folder game ----------------

        static Block AddBlock(Flowchart fc, string name, params Command[] cmds)
        {
            // Blocks are added to the flowchart's own GameObject; FindBlock later looks them up by
            // BlockName.
            var b = fc.gameObject.AddComponent<Block>();
            b.BlockName = name;
            b.CommandList.AddRange(cmds);
            return b;
        }

        static Act Hold(Flowchart fc, int frames, Action action = null)
        {
            var c = fc.gameObject.AddComponent<Act>();
            c.frames = frames;
            c.action = action;
            return c;
        }

        static object Photo(string block, Sprite sprite, string ghostBlock = null, Sprite ghostSprite = null, GameObject ghostRoot = null)
        {
            // GallerySprite is a nonpublic nested type, so it is made and filled by reflection;
            // hasGhostVersion is true exactly when a ghost block is given.
            var o = Activator.CreateInstance(typeof(FolderGameGallery).GetNestedType("GallerySprite", BindingFlags.NonPublic));
            Set(o, "associatedBlock", block, "sprite", sprite, "hasGhostVersion", ghostBlock != null, "ghostBlock", ghostBlock,
                "ghostSprite", ghostSprite, "ghostRoot", ghostRoot);
            return o;
        }

        static int Runs(Flowchart fc, string block) => fc.FindBlock(block).ExecutionCount;

        static void TypeKeys(InputField field, string letters)
        {
            // Each letter replaces the whole text; the InputField setter ignores text equal to the
            // current one, so a letter repeated back to back would fire onValueChanged only once,
            // which neither "ghosx" nor "ghost" does.
            foreach (var ch in letters) field.text = ch.ToString(); // each keystroke reaches onValueChanged
        }

        [Fact]
        public void FolderGameNavigatesScreensUnlocksGhostModeWithThePasswordAndDeletesTheGhost()
        {
            // The dialog flowchart (found by its root name) with the blocks the screens and the game run.
            var fc = Go("FolderCharacterDialog").AddComponent<Flowchart>();
            var ghostMode = fc.gameObject.AddComponent<BooleanVariable>();
            ghostMode.Key = "ghostMode";
            // Home holds for three frames, during which the phone is not interactive.
            AddBlock(fc, "Home", Hold(fc, 3));
            foreach (var n in new[] { "Photo1", "Photo2", "GhostPhoto", "Video", "DeleteCorrect", "DeleteMistake" }) AddBlock(fc, n);
            // The wrong-word block holds two frames; the test expects the boxes to be cleared
            // after it ends.
            AddBlock(fc, "Settings-Incorrect", Hold(fc, 2));
            // Unlocking sets ghostMode at once and continues, so GhostModeAvailable is true right
            // after the fifth letter.
            AddBlock(fc, "Settings-Unlock", Hold(fc, 0, () => ghostMode.Value = true));

            var phoneGo = Go("Phone", null, typeof(CanvasGroup), typeof(Animator));
            var phone = phoneGo.AddComponent<PhoneBehaviour>();
            var rootGo = Go("FolderRoot");
            rootGo.SetActive(false);
            var root = rootGo.AddComponent<FolderGameRoot>();
            var home = Make<FolderGameScreen>(Go("Home", rootGo.transform), "associatedBlock", "Home");

            var galleryGo = Go("Gallery", rootGo.transform);
            var ghostRoot = Go("GhostRoot", galleryGo.transform);
            var photoGhost = Go("PhotoGhost", galleryGo.transform);
            // The ghost photo's extra object starts hidden; ghost mode on the ghost photo shows
            // it.
            photoGhost.SetActive(false);
            var ghostButton = Go("GhostModeButton", galleryGo.transform).AddComponent<Button>();
            Anim(ghostButton.gameObject, c => c.AddParameter("GhostMode", AnimatorControllerParameterType.Bool));
            var image = Go("Image", galleryGo.transform).AddComponent<Image>();
            Sprite s1 = Spr("Photo1"), s2 = Spr("Photo2"), ghostSprite = Spr("Ghost");
            var invert = new Material(Shader.Find("UI/Invert"));
            // Photo1 has no ghost version; Photo2 has GhostPhoto, ghostSprite and photoGhost.
            var gallery = Make<FolderGameGallery>(galleryGo, "ghostRoot", ghostRoot, "root", root, "galleryImage", image, "uiInvertMaterial", invert,
                "ghostModeButton", ghostButton, "sprites", new List<object> { Photo("Photo1", s1), Photo("Photo2", s2, "GhostPhoto", ghostSprite, photoGhost) });

            var settingsGo = Go("Settings", rootGo.transform);
            var settings = settingsGo.AddComponent<FolderGameScreen>();
            var field = Go("Input", settingsGo.transform).AddComponent<InputField>();
            // Five boxes, one per letter of the password.
            var boxes = Enumerable.Range(0, 5).Select(k => Go("Box" + k, settingsGo.transform).AddComponent<Text>()).ToArray();
            var prompt = Make<FolderGameSettingsPrompt>(settingsGo, "inputField", field, "textBoxes", boxes, "flowchart", fc);
            // The prompt is hooked to the field here, so each keystroke from TypeKeys reaches it.
            field.onValueChanged.AddListener(prompt.OnValueChanged);
            var settingsGhost = Go("SettingsGhost", rootGo.transform).AddComponent<FolderGameScreen>();

            var videoGo = Go("Video", rootGo.transform);
            var player = videoGo.AddComponent<VideoPlayer>();
            player.clip = new VideoClip("Clip", 1.0);
            Image backing = Go("Backing", videoGo.transform).AddComponent<Image>(), done = Go("Done", videoGo.transform).AddComponent<Image>();
            var raw = Go("Raw", videoGo.transform).AddComponent<RawImage>();
            var video = Make<FolderGameVideoScreen>(videoGo, "associatedBlock", "Video", "videoPlayer", player, "rawImage", raw, "backingImg", backing, "doneImg", done);
            // The apps group holds the gallery and then the video; NextScreen is expected to be
            // the video.
            var apps = Make<FolderGameScreenWithChildren>(Go("Apps", rootGo.transform), "children", new List<FolderGameScreen> { gallery, video });

            Set(root, "phone", phone, "flowchart", fc, "screens", new FolderGameScreen[] { home, gallery, settings, settingsGhost, video, apps },
                "homeScreen", home, "settingsNoGhost", settings, "settingsGhost", settingsGhost);
            var helper = Make<FolderGameHelper>(Go("Helper"), "phone", phone, "uiRoot", root);
            var jaredGo = Go("Jared");
            Anim(jaredGo, c => TriggerState(c, "GivePhone", "GivePhone"));
            var jared = Make<FolderGameJared>(jaredGo, "helper", helper);
            rootGo.SetActive(true);
            // The phone starts hidden and no screen is shown before the story hands it over.
            Assert.Equal(0f, phone.CanvasGroup.alpha);
            Assert.False(home.gameObject.activeSelf || gallery.gameObject.activeSelf || video.gameObject.activeSelf);

            // Jared hands the phone over (a Lua runwait), then the story shows it on its home screen.
            bool given = false;
            IEnumerator Give() { yield return jared.GivePhoneAsync(); given = true; }
            Go("Lua").AddComponent<Host>().StartCoroutine(Give());
            StandIn.RunFor(0.1f);
            Assert.True(InState(jaredGo.GetComponent<Animator>(), "GivePhone"));
            Assert.True(StandIn.RunUntil(() => given, 1));
            jared.ShowRealPhone();
            Assert.Equal(1f, phone.CanvasGroup.alpha);
            Assert.True(home.gameObject.activeSelf);
            StandIn.Step();
            Assert.False(phone.Interactive);                        // locked while "Home" runs
            // Home holds three frames, then the phone turns interactive within the 1 s budget.
            Assert.True(StandIn.RunUntil(() => phone.Interactive, 1));

            root.ShowAnimated(gallery);
            Assert.False(home.gameObject.activeSelf);
            Assert.Same(s1, image.sprite);
            Assert.False(ghostButton.gameObject.activeSelf);
            Assert.Equal(1, Runs(fc, "Photo1"));                    // the photo's block runs once
            gallery.ShowNext();
            Assert.Same(s2, image.sprite);
            Assert.Equal(1, Runs(fc, "Photo2"));
            // Back returns to Home and runs its block a second time.
            root.Back();
            Assert.True(home.gameObject.activeSelf);
            Assert.Equal(2, Runs(fc, "Home"));

            // Settings: a wrong word, then GHOST (typed in lower case), which unlocks ghost mode.
            root.SelectSettingsScreen();
            Assert.True(settings.gameObject.activeSelf);
            StandIn.RunUntil(() => phone.Interactive, 1);
            TypeKeys(field, "ghosx");
            Assert.Equal("GHOSX", string.Concat(boxes.Select(b => b.text)));
            // The fifth letter completes a wrong word and runs Settings-Incorrect once.
            Assert.Equal(1, Runs(fc, "Settings-Incorrect"));
            StandIn.Step();
            Assert.True(StandIn.RunUntil(() => phone.Interactive, 1));
            Assert.Equal("", string.Concat(boxes.Select(b => b.text)));  // cleared when the block is over
            TypeKeys(field, "ghost");
            Assert.Equal(1, Runs(fc, "Settings-Unlock"));
            Assert.True(root.GhostModeAvailable);
            root.Back();
            root.SelectSettingsScreen();
            // With ghost mode unlocked, Settings opens the ghost version of the screen.
            Assert.True(settingsGhost.gameObject.activeSelf);

            // The apps group: its first child is current, the next is the video.
            root.ShowAnimated(apps);
            Assert.Same(video, apps.NextScreen);
            root.ShowAnimated(apps.NextScreen);
            Assert.Equal(1, Runs(fc, "Video"));
            // Before playing, the backing image shows and the done image does not.
            Assert.True(backing.enabled && !done.enabled);
            video.VideoClicked();
            // The clip lasts 1 s, so it ends within the 2 s budget and the done image appears.
            Assert.True(StandIn.RunUntil(() => done.enabled, 2));
            Assert.False(raw.enabled || backing.enabled);

            // Ghost mode in the gallery: only the ghost photo shows its ghost; deleting it is right.
            root.ShowAnimated(gallery);
            Assert.True(ghostButton.gameObject.activeSelf);
            gallery.OnGhostModeButtonPressed();
            // The current photo has no ghost version, so ghost mode only swaps the image to the
            // invert material.
            Assert.Same(invert, image.material);
            gallery.ShowNext();
            Assert.NotSame(invert, image.material);                 // moving on leaves ghost mode
            gallery.OnGhostModeButtonPressed();
            Assert.Same(ghostSprite, image.sprite);
            Assert.True(photoGhost.activeSelf);
            Assert.Equal(1, Runs(fc, "GhostPhoto"));
            gallery.OnGhostModeButtonPressed();
            Assert.False(photoGhost.activeSelf);                    // ghost mode off hides the photo's ghost
            gallery.OnGhostModeButtonPressed();
            // Deleting while the ghost is shown on the ghost photo is the right choice.
            gallery.Delete();
            Assert.Equal(1, Runs(fc, "DeleteCorrect"));
            Assert.False(photoGhost.activeSelf);
            Assert.True(video.gameObject.activeSelf);               // back, without its block
            // The video block still ran only once: going back to the video did not run it again.
            Assert.Equal(1, Runs(fc, "Video"));

            // Deleting a real photo is the mistake; with no photo left the gallery cannot open.
            root.ShowAnimated(gallery);
            gallery.Delete();
            Assert.Equal(1, Runs(fc, "DeleteMistake"));
            Assert.False(gallery.ScreenEnabled);
            root.ShowAnimated(gallery);
            Assert.True(video.gameObject.activeSelf);
            Assert.False(gallery.gameObject.activeSelf);
        }

        // ---------------- J50 Sliding block parachute ----------------

        [Fact]
        public void SlidingBlockParachuteButtonsSendGameWonOrReset()
        {
            var fsmGo = Go("SlidingBlockGame");
            var won = new Count();
            // FORCE_GAMEWON takes Playing to Won, whose Count records the win; RESET loops Playing
            // back to Playing.
            var fsm = Fsm(fsmGo, "Playing", ("Won", (FsmStateAction)won), "Playing FORCE_GAMEWON Won", "Playing RESET Playing");
            var panel = Go("Parachute", null, typeof(RectTransform));
            var group = panel.AddComponent<CanvasGroup>();
            var chute = Make<SlidingBlockParachute>(panel, "canvasGroup", group, "gameFSM", fsm);
            // Each button calls the given parachute handler through onClick, the way a real click
            // would.
            Button Btn(string n, UnityEngine.Events.UnityAction a)
            {
                var b = Go(n, panel.transform, typeof(RectTransform)).AddComponent<Button>();
                b.onClick.AddListener(a);
                return b;
            }
            var solve = Btn("Solve", chute.OnSolveClicked);
            var slide = Btn("Slide", chute.OnSlideClicked);
            StandIn.Step();
            var rt = panel.GetComponent<RectTransform>();

            chute.Show();
            StandIn.RunFor(1f);
            Assert.True(group.interactable);
            Assert.InRange(rt.anchoredPosition.y, 1f, 349f);       // rising slowly toward 350
            slide.onClick.Invoke();
            // Sliding makes the panel non-interactive and leaves the FSM in Playing.
            Assert.False(group.interactable);
            Assert.Equal("Playing", fsm.ActiveStateName);
            StandIn.RunFor(0.6f);
            // Within 0.6 s the panel is back at y = 0.
            Assert.Equal(0f, rt.anchoredPosition.y, 3);

            chute.Show();
            StandIn.RunFor(0.5f);
            solve.onClick.Invoke();
            Assert.Equal("Won", fsm.ActiveStateName);
            // Solving sends FORCE_GAMEWON once, so Won was entered once.
            Assert.Equal(1, won.n);
            StandIn.RunFor(0.6f);
            Assert.Equal(0f, rt.anchoredPosition.y, 3);
        }

        // ---------------- J47 Glee Club ----------------

        class Glee
        {
            public RhythmGameController ctrl; public PlayMakerFSM fsm; public Animator disco; public GleeClubSinger[] singers;
            public AudioSource music; public LaneController[] lanes;
            public Animator Singer(int k) => singers[k].GetComponent<Animator>();
        }

        /// <summary>
        /// A zero-length event at one sample carrying a text payload; at 1000 Hz sample 500 is 0.5
        /// s.
        /// </summary>
        static KoreographyEvent Ev(int sample, string text) =>
            new KoreographyEvent { StartSample = sample, EndSample = sample, Payload = new TextPayload { TextVal = text } };

        /// <summary>A 3 s song at 1000 Hz; round 1's track names FL at 0.5 s, ALL at 1.5 s, MR at 2 s; round 2's ML at 0.7 s.</summary>
        static Glee BuildGlee(float leadIn)
        {
            var g = new Glee();
            Go("Koreographer").AddComponent<Koreographer>();
            var koreo = ScriptableObject.CreateInstance<Koreography>();
            koreo.SampleRate = 1000;
            foreach (var (id, evs) in new[] { ("GleeClub-Round1", new[] { Ev(500, "FL"), Ev(1500, "ALL"), Ev(2000, "MR") }), ("GleeClub-Round2", new[] { Ev(700, "ML") }) })
            {
                var track = ScriptableObject.CreateInstance<KoreographyTrack>();
                track.EventID = id;
                foreach (var e in evs) track.AddEvent(e);
                koreo.AddTrack(track);
            }
            var musicGo = Go("Music");
            g.music = musicGo.AddComponent<AudioSource>();
            g.music.playOnAwake = false;
            // 3000 samples at 1000 Hz make the song 3 s long, so the round completes about 3 s
            // after the music starts.
            g.music.clip = AudioClip.Create("Song", 3000, 1, 1000, false);
            var player = Make<MultiMusicPlayer>(musicGo, "koreography", koreo);

            var root = Go("GleeClub");
            root.SetActive(false);
            g.fsm = root.AddComponent<PlayMakerFSM>();
            // round chooses the track, GleeClub-Round1 or GleeClub-Round2; incorrectAccumulator
            // starts at 3 so the bonk's clearing to 0 is visible; the ambient colours are checked
            // at the start and end of the song.
            g.fsm.FsmVariables.Add(new FsmInt("round") { Value = 1 });
            g.fsm.FsmVariables.Add(new FsmGameObject("activeSinger"));
            g.fsm.FsmVariables.Add(new FsmFloat("incorrectAccumulator") { Value = 3 });
            g.fsm.FsmVariables.Add(new FsmColor("startAmbientColor") { Value = Color.red });
            g.fsm.FsmVariables.Add(new FsmColor("targetAmbientColor") { Value = Color.blue });
            g.disco = Anim(Go("DiscoBall", root.transform), c => c.AddParameter("Spinning", AnimatorControllerParameterType.Bool));
            // Singers are made in FL, ML, MR, FR order and assigned to the controller in that same
            // order.
            g.singers = new[] { "FL", "ML", "MR", "FR" }.Select(n =>
            {
                var sg = Go(n, root.transform);
                // Miss plays the Bonk state and returns to Idle; Solo is the singer's solo bool.
                var a = Anim(sg, c => TriggerState(c, "Miss", "Bonk", ("Solo", AnimatorControllerParameterType.Bool)));
                return Make<GleeClubSinger>(sg, "gameFSM", g.fsm, "choirSource", Go("Choir", sg.transform).AddComponent<AudioSource>(),
                    "soloSource", Go("Solo", sg.transform).AddComponent<AudioSource>(), "animator", a);
            }).ToArray();
            // Only FL and MR get lanes, so only FL and MR events produce notes; the MR lane is
            // moved to x = 3.
            g.lanes = new[] { "FL", "MR" }.Select(n => Make<LaneController>(Go("Lane" + n, root.transform), "matchedPayloads", new List<string> { n }, "spawnDistance", 1f)).ToArray();
            g.lanes[1].transform.position = new Vector3(3, 0, 0);
            var note = Go("Note");
            // The note archetype stays inactive; notes are clones of it, reused after a miss.
            note.SetActive(false);
            g.ctrl = root.AddComponent<RhythmGameController>();
            g.ctrl.noteLanes = g.lanes.ToList();
            g.ctrl.noteObjectArchetype = note.AddComponent<NoteObject>();
            g.ctrl.leadInTime = leadIn;
            g.ctrl.audioCom = g.music;
            g.ctrl.musicPlayer = player;
            g.ctrl.gameFSM = g.fsm;
            g.ctrl.discoBallAnimator = g.disco;
            (g.ctrl.FLSinger, g.ctrl.MLSinger, g.ctrl.MRSinger, g.ctrl.FRSinger) = (g.singers[0], g.singers[1], g.singers[2], g.singers[3]);
            root.SetActive(true);
            StandIn.Step();
            return g;
        }

        static NoteObject[] Notes() => Live<NoteObject>("Clone");

        [Fact]
        public void GleeClubRoundPlaysTheSongSetsTargetsBonksSingsAllAndCompletesAtTheEnd()
        {
            var g = BuildGlee(0f);
            g.ctrl.DoStartRhythmGame();
            StandIn.Step();
            Assert.True(g.music.isPlaying);   // no lead-in: the song starts at once and keeps playing
            Assert.False(g.ctrl.Complete);
            Assert.False(g.ctrl.WaitingToStart);
            Assert.True(g.ctrl.IsCorrectSinger(g.singers[1].gameObject)); // no target yet

            // The FL lane's note comes down toward the lane, one unit a second.
            var n = Assert.Single(Notes());
            // FL is at 0.5 s and spawnDistance is 1 at one unit a second, so the note starts 0.5
            // above its lane and is a little lower after a frame.
            Assert.InRange(n.transform.position.y - g.lanes[0].transform.position.y, 0.4f, 0.5f);
            Assert.True(StandIn.RunUntil(() => g.ctrl.TargetEventPayload == "FL", 1));
            Assert.True(g.ctrl.IsCorrectSinger(g.singers[0].gameObject));
            Assert.False(g.ctrl.IsCorrectSinger(g.singers[1].gameObject));
            g.ctrl.DoBonk();
            StandIn.Step();
            Assert.True(InState(g.Singer(0), "Bonk"));
            // Only the target singer, FL, plays Bonk.
            Assert.False(InState(g.Singer(1), "Bonk"));
            Assert.True(StandIn.RunUntil(() => !n.gameObject.activeSelf, 0.2f)); // missed: back to the pool

            // The FSM restarts the round: the song and the lanes start over.
            g.ctrl.Restart();
            StandIn.Step();
            Assert.True(g.music.isPlaying && g.music.time < 0.1f);
            // The note reused for the restarted round is the same object that was returned after
            // the miss.
            Assert.Same(n, Assert.Single(Notes().Where(x => x.gameObject.activeSelf)));

            Assert.True(StandIn.RunUntil(() => g.ctrl.TargetEventPayload == "ALL", 2));
            g.ctrl.StartSingAll();
            Assert.True(g.disco.GetBool("Spinning"));
            // Singing all puts every singer in solo and any singer counts as correct.
            Assert.All(g.singers, s => Assert.True(s.InSolo));
            Assert.True(g.ctrl.IsCorrectSinger(g.singers[3].gameObject));
            StandIn.RunFor(0.55f);
            // Colours are compared by their printed form; 0.55 s into singing all the ambient
            // light is still startAmbientColor, red.
            Assert.Equal(Color.red.ToString(), RenderSettings.ambientLight.ToString());
            g.ctrl.StopSingAll();
            Assert.All(g.singers, s => Assert.True(s.InChoir));
            Assert.True(StandIn.RunUntil(() => g.ctrl.TargetEventPayload == "MR", 1));
            // The pooled note now comes down the MR lane at x = 3.
            Assert.Equal(3f, Assert.Single(Notes()).transform.position.x); // the pooled note comes down the MR lane

            Assert.True(StandIn.RunUntil(() => g.ctrl.Complete, 1.5f));
            Assert.False(g.music.isPlaying);
            Assert.True(g.ctrl.WaitingToStart);
            // At completion the ambient light is targetAmbientColor, blue.
            Assert.Equal(Color.blue.ToString(), RenderSettings.ambientLight.ToString());

            // The next round's lanes hold its events only (none for FL or MR), also after a restart.
            g.fsm.FsmVariables.FindFsmInt("round").Value = 2;
            g.ctrl.DoStartRhythmGame();
            g.ctrl.Restart();
            // Round 2's only event is ML, which has no lane, so no note becomes active within 2.5
            // s.
            Assert.False(StandIn.RunUntil(() => Notes().Any(x => x.gameObject.activeSelf), 2.5f));
        }

        [Fact]
        public void GleeClubJudgesTheSingerOfTheCurrentRoundAndAllOnlyWhileSpinning()
        {
            var g = BuildGlee(0.5f);
            g.fsm.FsmVariables.FindFsmInt("round").Value = 2;
            g.ctrl.DoStartRhythmGame();
            StandIn.RunFor(0.3f);
            // With a 0.5 s lead-in the music has not started 0.3 s in.
            Assert.False(g.music.isPlaying);        // lead-in
            Assert.True(g.ctrl.WaitingToStart);
            // Round 2's track has only ML, which has no lane, so no note is spawned.
            Assert.Empty(Notes());                  // round 2's track has no FL/MR events for the lanes
            Assert.True(StandIn.RunUntil(() => g.ctrl.TargetEventPayload == "ML", 1.5f));
            // The ML target comes at its event time, 0.7 s into the music.
            Assert.InRange(g.music.time, 0.69f, 0.75f);
            Assert.False(g.ctrl.WaitingToStart);
            Assert.True(StandIn.RunUntil(() => g.music.time > 1.6f, 2));
            Assert.Equal("ML", g.ctrl.TargetEventPayload); // round 1's events are not this round's
            // Outside singing all, a null singer is never correct.
            Assert.False(g.ctrl.IsCorrectSinger(null));
            Assert.True(g.ctrl.IsCorrectSinger(g.singers[1].gameObject));
            g.ctrl.DoBonk();
            StandIn.Step();
            Assert.True(InState(g.Singer(1), "Bonk"));
            g.singers[1].BonkDone();                // the bonk animation's event clears the FSM's wrong count
            // BonkDone took the FSM's incorrectAccumulator from 3 to 0.
            Assert.Equal(0f, g.fsm.FsmVariables.FindFsmFloat("incorrectAccumulator").Value);

            g.ctrl.Restart();
            g.fsm.FsmVariables.FindFsmInt("round").Value = 1;
            Assert.True(StandIn.RunUntil(() => g.ctrl.TargetEventPayload == "ALL", 3));
            Assert.False(g.ctrl.IsCorrectSinger(g.singers[0].gameObject)); // ALL before the ball spins
            g.ctrl.StartSingAll();
            Assert.True(g.ctrl.IsCorrectSinger(null));
            // A bonk on ALL hits everyone but the FSM's active singer.
            g.fsm.FsmVariables.FindFsmGameObject("activeSinger").Value = g.singers[2].gameObject;
            g.ctrl.DoBonk();
            StandIn.Step();
            // MR (index 2), the active singer, is spared; FL, ML and FR play Bonk.
            Assert.Equal(new[] { true, true, false, true }, Enumerable.Range(0, 4).Select(k => InState(g.Singer(k), "Bonk")));
        }
    }
}
