/*
 * Builds six minigame scenes in code and drives them step by step. Each test creates objects under
 * an inactive root, sets private fields through StandIn.SetField, activates the root and steps
 * once, so components wake with their references in place. The game's graphs are played by sending
 * FSM events, running flowchart blocks and calling component methods in the graph's order. Frames
 * advance only through StandIn.Step, RunFor and RunUntil. Results are read from animator state
 * names, FSM variables and states, block execution counts, transforms and saved values.
 */
using System;
using System.Linq;
using Fungus;
using HutongGames.PlayMaker;
using NorlaNia;
using UnityEngine;
using UnityEngine.UI;
using ZalnoFen.Serialization;
using Xunit;

namespace NorlaNia.Tests
{
    /// <summary>
    /// Pancakes, soda kid, claw machine, match inheritance, family tree and art dealer. The scenes, FSMs,
    /// flowcharts and animator controllers are built here; the FSM's part is played by sending its events and
    /// calling the helpers in its order (PlayMaker "Call Method" as <see cref="Call"/>, Fungus "Invoke Method"
    /// as <see cref="Invoke"/>).
    /// </summary>
    public class MoreMinigameTests : StandInTest
    {
        /// <summary>PlayMaker's Call Method action: runs on entering the state.</summary>
        class Call : FsmStateAction
        {
            /// <summary>
            /// Delegate run each time the owning FSM enters the state; OnEnter calls it unguarded,
            /// so it must be set before the state can be entered.
            /// </summary>
            public Action Act;
            /// <summary>
            /// Finish after the delegate lets a FINISHED transition fire; the match-inheritance
            /// test relies on this to get from Recalculate back to Idle.
            /// </summary>
            public override void OnEnter() { Act(); Finish(); }
        }

        /// <summary>Fungus's Invoke Method command.</summary>
        class Invoke : Command
        {
            /// <summary>
            /// Delegate run when the block reaches this command; it must be set before the block
            /// executes.
            /// </summary>
            public Action Act;
            /// <summary>
            /// Continue moves the block on to its next command once the delegate returns.
            /// </summary>
            public override void OnEnter() { Act(); Continue(); }
        }

        /// <summary>
        /// Creates a named object, parents it when a parent is given, and adds each component type
        /// in the order listed.
        /// </summary>
        static GameObject Go(string name, GameObject parent, params Type[] components)
        {
            var go = new GameObject(name);
            // Passing false keeps the child's local transform as set, so later localPosition
            // values are relative to the parent.
            if (parent != null) go.transform.SetParent(parent.transform, false);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>An inactive root: the scene's objects wake when it is activated, after their fields are set.</summary>
        static GameObject Scene()
        {
            var root = new GameObject("Scene");
            // Deactivated before any child exists, so every component added beneath it waits for
            // SetActive(true) before Awake and OnEnable run.
            root.SetActive(false);
            return root;
        }

        /// <summary>
        /// Adds the FSM and its named states with no transitions; callers add transitions and
        /// variables afterwards.
        /// </summary>
        static PlayMakerFSM Fsm(GameObject go, params string[] states)
        {
            var fsm = go.AddComponent<PlayMakerFSM>();
            foreach (var s in states) fsm.Fsm.AddState(s);
            return fsm;
        }

        /// <summary>
        /// Adds a Block to the flowchart's object and names it, so ExecuteBlock can reach it by
        /// name; the commands keep the order given.
        /// </summary>
        static Block AddBlock(Flowchart flowchart, string name, params Command[] commands)
        {
            var block = flowchart.gameObject.AddComponent<Block>();
            block.BlockName = name;
            block.CommandList.AddRange(commands);
            return block;
        }

        /// <summary>
        /// Adds a Fungus variable of type T with a key and a starting value; for example
        /// Var&lt;IntegerVariable, int&gt;(flowchart, "Lives", 3).
        /// </summary>
        static T Var<T, V>(Flowchart flowchart, string key, V value) where T : VariableBase<V>
        {
            var v = flowchart.gameObject.AddComponent<T>();
            v.Key = key;
            v.Value = value;
            return v;
        }

        /// <summary>
        /// Makes an 8 by 8 sprite from a blank texture and names it, since the tests identify
        /// sprites by name, such as "Check" or "Pancake6".
        /// </summary>
        static Sprite Sprite(string name) { var s = UnityEngine.Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero); s.name = name; return s; }

        /// <summary>States of 0.5 s, the first the default; a condition "Name" is a trigger, "?Name"/"!Name" a bool
        /// true/false, null a transition at exit time.</summary>
        static AnimatorController Controller(params (string from, string to, string cond)[] transitions)
        {
            var c = new AnimatorController();
            foreach (var (from, to, cond) in transitions)
            {
                // Each state name is added once, on its first appearance; a null name is skipped.
                foreach (var n in new[] { from, to })
                    if (n != null && c.layers[0].states.All(s => s.name != n)) c.AddState(n, 0.5f);
                // A null condition gives an exit-time transition, so the from state moves on after
                // its 0.5 s; ToHappy to HappyFace and Dispensing to Idle use this.
                if (cond == null) { c.layers[0].states.First(s => s.name == from).AddTransition(c.layers[0].states.First(s => s.name == to), true); continue; }
                var p = cond.TrimStart('!', '?');
                // cond equals p only when no prefix was trimmed, so a bare name makes a Trigger
                // and a prefixed one a Bool. The first transition naming a parameter fixes its
                // type; "?DoTrain" adds the bool, and "!DoTrain" reuses it.
                if (c.parameters.All(x => x.name != p)) c.AddParameter(p, cond == p ? AnimatorControllerParameterType.Trigger : AnimatorControllerParameterType.Bool);
                var t = c.layers[0].states.First(s => s.name == from).AddTransition(c.layers[0].states.First(s => s.name == to));
                // If serves both triggers and "?" bools, and IfNot only a leading "!"; the 0
                // threshold has no effect on these two modes.
                t.AddCondition(cond.StartsWith("!") ? AnimatorConditionMode.IfNot : AnimatorConditionMode.If, 0, p);
            }
            return c;
        }

        static Animator AnimatorOn(GameObject go, AnimatorController c)
        {
            // Reuses an Animator already on the object, such as one added through Go's component
            // list, instead of adding a second.
            var a = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
            a.runtimeAnimatorController = c;
            return a;
        }

        /// <summary>
        /// Turns the layer-0 state into a name by testing a fixed list of the states the tests wait
        /// on; a state outside the list, such as ToHappy or HappyFace, yields null.
        /// </summary>
        static string State(Animator a) => new[] { "Idle", "Wait", "Eat", "Dispensing", "TrainHold", "TrainLoop", "Offscreen", "CHECK-SR", "Mark", "Done" }
            .FirstOrDefault(n => a.GetCurrentAnimatorStateInfo(0).IsName(n));

        /// <summary>The platform object of the GlobalUI scene: save depot (initialised) and data store.</summary>
        static NorlaNiaDataStore Store()
        {
            // The platform and store are root objects outside any test scene, so they are active
            // at once, and the depot is initialised before the store exists.
            var platform = new GameObject("Platform");
            platform.AddComponent<SaveDepot>().Initialize(Application.persistentDataPath);
            return new GameObject("DataStore").AddComponent<NorlaNiaDataStore>();
        }

        // ---------------------------------------------------------------- Pancakes (J39)

        static PancakeData[] Pancakes(int n) => Enumerable.Range(1, n).Select(v =>
        {
            // Values run 1 to n, so index i holds value i + 1; Pancakes(6)[5] has value 6 and
            // sprite "Pancake6".
            var d = ScriptableObject.CreateInstance<PancakeData>();
            d.value = v;
            d.sprite = Sprite("Pancake" + v);
            return d;
        }).ToArray();

        /// <summary>
        /// Builds a plate whose Stack child holds six slots with sprite renderers, and sets the
        /// stack, FSM and shared pancake table on the plate. trainEffect is public; the train test
        /// builds plate B with 2 and expects a speed factor of 1.5 from it.
        /// </summary>
        static PancakePlate Plate(string name, GameObject parent, PlayMakerFSM fsm, PancakeData[] all, int effect = 0)
        {
            var plate = Go(name, parent);
            var stackGo = Go("Stack", plate);
            // Slot indices run 0 to 5 as SlotFilled reads them: after PopulateStack(3), slot 2 is
            // filled and slot 3 is not.
            var slots = Enumerable.Range(0, 6).Select(i => Go("PancakeSlot-" + i, stackGo, typeof(SpriteRenderer)).AddComponent<PancakeSlot>()).ToArray();
            var stack = stackGo.AddComponent<PancakeStack>();
            StandIn.SetField(stack, "slots", slots);
            var p = plate.AddComponent<PancakePlate>();
            StandIn.SetField(p, "gameFSM", fsm);
            StandIn.SetField(p, "stack", stack);
            StandIn.SetField(p, "allPancakeDatas", all);
            p.trainEffect = effect;
            return p;
        }

        /// <summary>
        /// One scene serves five phases, each starting where the last one left off: the carry
        /// leaves A with five pancakes, the eat sequence empties every plate, hunger then climbs
        /// until the game is lost, and sorting refills A and B.
        /// </summary>
        [Fact]
        public void PancakesCarriedPancakeRoundTrainAliceHungerAndSorting()
        {
            var scene = Scene();
            var fsm = Fsm(Go("PancakeGame", scene), "Play", "Lost");
            // GAME_LOST is global, so it reaches Lost from whatever state the FSM is in; the
            // hunger phase waits for it.
            fsm.Fsm.AddGlobalTransition("GAME_LOST", "Lost");
            // liveData is the slot a lifted pancake passes through between plates; score holds the
            // hunger level that the eat and game-over phases assert.
            var liveData = fsm.FsmVariables.Add(new FsmObject("liveData"));
            var score = fsm.FsmVariables.Add(new FsmFloat("score"));
            var all = Pancakes(6);
            var a = Plate("PlateA", scene, fsm, all);
            var b = Plate("PlateB", scene, fsm, all, effect: 2);
            var c = Plate("PlateC", scene, fsm, all);
            var hunger = Go("Hunger", scene).AddComponent<HangerManagement>();
            // At 0.05 per second, hunger climbs from the 0.25 left after eating to 1 in (1 - 0.25)
            // / 0.05 = 15 s, inside the 16 s the game-over wait allows.
            StandIn.SetField(hunger, "hangerPerSecond", 0.05f);
            StandIn.SetField(hunger, "gameFSM", fsm);

            var trainGo = Go("Train", scene);
            var source = trainGo.AddComponent<AudioSource>();
            // Ten seconds of audio (441000 samples at 44100 Hz), so the loop sound is still
            // playing when isPlaying is checked partway through a pass.
            source.clip = AudioClip.Create("TrainLoop", 44100 * 10, 1, 44100, false);
            // Enter takes Offscreen to TrainHold; the DoTrain bool moves between TrainHold and
            // TrainLoop in both directions.
            var trainCtl = Controller(("Offscreen", "TrainHold", "Enter"), ("TrainHold", "TrainLoop", "?DoTrain"), ("TrainLoop", "TrainHold", "!DoTrain"));
            var loop = trainCtl.layers[0].states.First(s => s.name == "TrainLoop");
            // A 2 s looping pass whose speed follows SpeedFactor; at 1.5 a full pass takes about
            // 1.33 s, within the 1.5 s wait below.
            loop.length = 2f; loop.loop = true; loop.speedParameter = "SpeedFactor";
            // The flipper reads the pass's halfway point from whatever state plays on the frame it sets DoTrain:
            // a long hold keeps that reading below 0.4.
            trainCtl.layers[0].states.First(s => s.name == "TrainHold").length = 100f;
            // SpeedFactor starts at 1, so passes run at normal speed until a plate changes it.
            trainCtl.AddParameter("SpeedFactor", AnimatorControllerParameterType.Float, 1f);
            var trainAnimator = AnimatorOn(trainGo, trainCtl);
            // Alice goes from Idle to Eat when the Eat trigger fires.
            var alice = AnimatorOn(Go("Alice", scene), Controller(("Idle", "Eat", "Eat")));
            var train = trainGo.AddComponent<ForwardBackwardTrainFlipper>();
            StandIn.SetField(train, "aliceAnimator", alice);
            StandIn.SetField(train, "hangerManager", hunger);
            StandIn.SetField(train, "plates", new[] { a, b, c });

            var locations = Enumerable.Range(0, 3).Select(i => Go("Location" + i, scene)).ToArray();
            // The three locations sit 4 units apart along x, at 0, 4 and 8.
            for (int i = 0; i < 3; i++) locations[i].transform.position = new Vector3(i * 4, 0, 0);
            var sorter = Go("Sorter", scene).AddComponent<BubbleSortManager>();
            StandIn.SetField(sorter, "plateLocations", locations);
            StandIn.SetField(sorter, "plates", new[] { a.gameObject, b.gameObject, c.gameObject });
            // Activation wakes every component with its fields already set; one Step then lets
            // Start run before the test calls into them.
            scene.SetActive(true);
            StandIn.Step();

            // Round set-up, then the player lifts A's top pancake into "liveData" and drops it on B.
            a.PrepRound1();
            // A target of one pancake means the single push below completes B's round.
            b.SetTargetStackCount(1);
            Assert.False(b.RoundComplete);
            // The lift takes A's top, which the asserts show is value 6, and leaves 5 below it.
            a.PopToLiveData();
            var carried = (PancakeData)liveData.Value;
            Assert.Equal(6, carried.value);
            Assert.True(b.CanPush(carried));
            // Pushing empties liveData, and B's top slot then shows the sprite of all[5].
            b.PushLiveData();
            Assert.Null(liveData.Value);
            Assert.True(b.RoundComplete);
            Assert.Equal(5, a.GetStack().Count);
            Assert.Same(all[5].sprite, b.GetStack().TopPopulated.SpriteRenderer.sprite);

            // The train enters, arrives 4-7 s after SetDoTrain, a speed-up plate makes it run at 1.5, and the pass ends.
            train.StartCoroutine(train.WaitForEntrance());
            // WaitForEntrance is expected to take the train from Offscreen to TrainHold within 2
            // s.
            Assert.True(StandIn.RunUntil(() => State(trainAnimator) == "TrainHold", 2f));
            // The test expects DoTrain still false 3.9 s after this call and TrainLoop within 3.2
            // s more, so the bool must turn on between about 4 s and 7.1 s.
            train.SetDoTrain(true, false, 1);
            StandIn.RunFor(3.9f);
            Assert.False(trainAnimator.GetBool("DoTrain"));
            Assert.True(StandIn.RunUntil(() => State(trainAnimator) == "TrainLoop", 3.2f));
            Assert.True(source.isPlaying);
            // B was built with trainEffect 2, and its effect is checked as a SpeedFactor of
            // exactly 1.5.
            train.AlterMovementForPlate(b);
            Assert.Equal(1.5f, trainAnimator.GetFloat("SpeedFactor"));
            Assert.True(StandIn.RunUntil(() => State(trainAnimator) == "TrainHold", 1.5f));
            Assert.False(source.isPlaying);
            // Eight seconds is longer than the whole delay window measured above, so a queued
            // second pass would have started by then.
            StandIn.RunFor(8f);
            Assert.Equal("TrainHold", State(trainAnimator)); // no charge left: no second train

            // Alice eats: the train runs in, stops, she eats, every plate is cleared and hunger drops to 0.25.
            score.Value = 0.9f;
            // With score at 0.9, the eat sequence must bring it to 0.25; the 0.26 upper bound
            // allows up to 0.2 s of renewed rise at 0.05 per second.
            train.StartCoroutine(train.RunAliceEatSequence());
            // A's stack emptying marks the clearing step, and by then Alice must be in Eat and B
            // must be empty too.
            Assert.True(StandIn.RunUntil(() => a.GetStack().Count == 0, 5f));
            Assert.Equal("Eat", State(alice));
            Assert.Equal(0, b.GetStack().Count);
            Assert.InRange(score.Value, 0.25f, 0.26f);
            Assert.True(train.IsDoingAliceSequence());
            // The reset is a separate coroutine, and IsDoingAliceSequence must turn false within 3
            // s of starting it.
            train.StartCoroutine(train.ResetTrainFromEatSequence());
            Assert.True(StandIn.RunUntil(() => !train.IsDoingAliceSequence(), 3f));

            // Hunger keeps rising to 1: GAME_LOST.
            Assert.Equal("Play", fsm.ActiveStateName);
            // The FSM has stayed in Play since activation; Lost is reachable only through the
            // global GAME_LOST.
            Assert.True(StandIn.RunUntil(() => fsm.ActiveStateName == "Lost", 16f));
            // Score reads exactly 1 once the game is lost.
            Assert.Equal(1f, score.Value);

            // Sorting by top pancake: A(3) B(2) C(empty) ends as B, A, C at locations 0, 1, 2.
            a.PopulateStack(3);
            // C was emptied by the eat sequence and stays empty, so it has no top pancake to sort
            // by.
            b.PopulateStack(2);
            // The test gives the moves 10 s, then compares each plate's position with a location
            // object.
            sorter.DoSorting(true);
            StandIn.RunFor(10f);
            Assert.Equal(locations[0].transform.position, b.transform.position);
            Assert.Equal(locations[1].transform.position, a.transform.position);
            Assert.Equal(locations[2].transform.position, c.transform.position);
        }

        /// <summary>
        /// A fresh plate tests the push rule and the empty cases apart from the train.
        /// </summary>
        [Fact]
        public void PancakesStackingRule()
        {
            var scene = Scene();
            var fsm = Fsm(Go("PancakeGame", scene), "Play");
            var liveData = fsm.FsmVariables.Add(new FsmObject("liveData"));
            var all = Pancakes(6);
            var plate = Plate("Plate", scene, fsm, all);
            scene.SetActive(true);

            // Only a higher pancake goes on top; an equal or lower one is refused; anything goes on an empty plate.
            Assert.True(plate.CanPush(all[0]));
            // Popping an empty plate returns null and does not throw.
            Assert.Null(plate.Pop());
            plate.PopToLiveData();
            Assert.Null(liveData.Value);
            plate.PushLiveData(); // nothing carried: nothing pushed
            Assert.Equal(0, plate.GetStack().Count);
            // After PopulateStack(3) the top is value 3: all[2] (equal) and all[1] (lower) are
            // refused, and all[3] (value 4) is accepted.
            plate.PopulateStack(3);
            Assert.False(plate.CanPush(all[2]));
            Assert.False(plate.CanPush(all[1]));
            Assert.True(plate.CanPush(all[3]));
            Assert.True(plate.GetStack().SlotFilled(2));
            Assert.False(plate.GetStack().SlotFilled(3));
            // ClearAll returns how many pancakes it removed, 3 here, and leaves no populated top.
            Assert.Equal(3, plate.ClearAll());
            Assert.Null(plate.GetStack().TopPopulated);
            // A target of 3 minus 3 leaves a remaining count of zero, and that marks the round
            // complete with no push at all.
            plate.SetTargetStackCount(3);
            plate.SubtractTargetCount(3);
            Assert.True(plate.RoundComplete);
        }

        // ---------------------------------------------------------------- Soda kid (J40)

        static SodaKidHelper SodaScene(GameObject scene, string bad, string fave, string choice1, string choice2, out Flowchart flowchart, out PlayMakerFSM fsm, out FsmArray cup)
        {
            // The flowchart holds lives, flavours, the two recipe names and the name of the block
            // to return to; the FSM waits for ACTIVATE to start Mixing.
            flowchart = Go("Flowchart", scene).AddComponent<Flowchart>();
            Var<IntegerVariable, int>(flowchart, "Lives", 3);
            Var<StringVariable, string>(flowchart, "BadFlavor", bad);
            Var<StringVariable, string>(flowchart, "FaveFlavor", fave);
            Var<StringVariable, string>(flowchart, "Choice1", choice1);
            Var<StringVariable, string>(flowchart, "Choice2", choice2);
            // Names a block that callers add themselves; the hand-off test adds Round1-Done and
            // counts its runs.
            Var<StringVariable, string>(flowchart, "ReturnBlock", "Round1-Done");
            fsm = Fsm(Go("SodaGame", scene), "Waiting", "Mixing");
            fsm.Fsm.AddTransition("Waiting", "ACTIVATE", "Mixing");
            // The cup is an enum array typed to the ingredient names, so Pour can store enum
            // values directly.
            cup = fsm.FsmVariables.Add(new FsmArray("temp_recipe") { ElementType = VariableType.Enum, ObjectType = typeof(SodaKidIngredient.IngredientName) });
            fsm.FsmVariables.Add(new FsmString("returnBlock"));
            var helperGo = Go("SodaKid", scene);
            // Happy leads through ToHappy to HappyFace at exit time; no transition reads showHand,
            // which the test sets by hand.
            var kidCtl = Controller(("Idle", "ToHappy", "Happy"), ("ToHappy", "HappyFace", null));
            kidCtl.AddParameter("showHand", AnimatorControllerParameterType.Bool);
            var helper = helperGo.AddComponent<SodaKidHelper>();
            StandIn.SetField(helper, "flowchart", flowchart);
            StandIn.SetField(helper, "gameFSM", fsm);
            StandIn.SetField(helper, "sodaKidAnimator", AnimatorOn(Go("Kid", scene), kidCtl));
            // The hand object is active when created, and the reaction test expects it still
            // active at the end.
            StandIn.SetField(helper, "handRoot", Go("Hand", scene));
            return helper;
        }

        /// <summary>
        /// Replaces the cup's contents in order by resizing to zero and growing one slot per item;
        /// Pour(cup) with no items leaves it empty.
        /// </summary>
        static void Pour(FsmArray cup, params SodaKidIngredient.IngredientName[] items)
        {
            cup.Resize(0);
            foreach (var i in items) { cup.Resize(cup.Length + 1); cup.Set(cup.Length - 1, i); }
        }

        /// <summary>
        /// Each dispenser sits at height 3 with its own FSM holding a Dispensing bool, an animator
        /// that plays Dispensing for 0.5 s on Dispense, an Arm child, short click and pour sounds,
        /// and its own drop object.
        /// </summary>
        static SodaKidIngredient Dispenser(GameObject scene, SodaKidIngredient.IngredientName ingredient, float x)
        {
            var go = Go(ingredient.ToString(), scene);
            go.transform.position = new Vector3(x, 3, 0);
            Fsm(go, "Ready").FsmVariables.Add(new FsmBool("Dispensing"));
            AnimatorOn(go, Controller(("Idle", "Dispensing", "Dispense"), ("Dispensing", "Idle", null)));
            go.AddComponent<AudioSource>();
            var d = go.AddComponent<SodaKidIngredient>();
            StandIn.SetField(d, "ingredient", ingredient);
            StandIn.SetField(d, "arm", Go("Arm", go).transform);
            // The drop target sits at z 5, and only the arm's x and y are compared with it.
            var drop = Go("Drop", scene);
            drop.transform.position = new Vector3(0, -2, 5);
            StandIn.SetField(d, "dropTarget", drop.transform);
            StandIn.SetField(d, "clickSound", AudioClip.Create("Click", 4410, 1, 44100, false));
            StandIn.SetField(d, "dispenseSound", AudioClip.Create("Pour", 4410, 1, 44100, false));
            return d;
        }

        /// <summary>
        /// Runs one hand-off cycle: the Fungus start block hands control to the FSM, both
        /// dispensers pour, and the Serve state returns control to Fungus only if the cup matches
        /// the first recipe.
        /// </summary>
        [Fact]
        public void SodaKidFungusHandsOffDispensersFillTheCupAndTheRightRecipeReturns()
        {
            var scene = Scene();
            // The recipe test shows cola plus fruit satisfies Choice1 here, and those are the two
            // dispensers this test pours from.
            var helper = SodaScene(scene, "Sick Lemon", "Cold Cola", "Cool Guy Juice", "Dr. Giggler", out var flowchart, out var fsm, out var cup);
            var done = AddBlock(flowchart, "Round1-Done");
            var start = AddBlock(flowchart, "Round1-Start", Go("HandOff", scene).AddComponent<Invoke>());
            ((Invoke)start.CommandList[0]).Act = helper.HandOffToPlaymaker;
            // Serve is entered on SERVE from Mixing; HandOffToFungus runs only when Choice1Correct
            // holds.
            fsm.Fsm.AddState("Serve", new Call { Act = () => { if (helper.Choice1Correct()) helper.HandOffToFungus(); } });
            fsm.Fsm.AddTransition("Mixing", "SERVE", "Serve");
            var cola = Dispenser(scene, SodaKidIngredient.IngredientName.ColdCola, -2);
            var fruit = Dispenser(scene, SodaKidIngredient.IngredientName.FruitOne, 2);
            scene.SetActive(true);
            StandIn.Step();

            // Fungus hands over to the FSM with the block to come back to; the FSM reads the lives from Fungus.
            flowchart.ExecuteBlock("Round1-Start");
            // One Step after ExecuteBlock, the hand-off is checked: the FSM is in Mixing,
            // returnBlock holds Fungus's ReturnBlock, and Lives reads 3.
            StandIn.Step();
            Assert.Equal("Mixing", fsm.ActiveStateName);
            Assert.Equal("Round1-Done", fsm.FsmVariables.FindFsmString("returnBlock").Value);
            Assert.Equal(3, helper.Lives);

            // Each click dispenses once; a second click while busy is ignored; the FSM adds the ingredient.
            foreach (var d in new[] { cola, fruit })
            {
                var animator = d.GetComponent<Animator>();
                // Counts the frames spent in Dispensing; the 25 to 35 range fits one 0.5 s state
                // and rules out two back to back.
                int entered = 0;
                d.StartDispensing();
                Assert.True(d.IsDispensing);
                // A second click while IsDispensing is true; the frame count below shows it
                // started no second pour.
                d.StartDispensing();
                Assert.True(StandIn.RunUntil(() => { if (State(animator) == "Dispensing") entered++; return !d.IsDispensing; }, 3f));
                Assert.InRange(entered, 25, 35); // one 0.5 s pour
                // The arm ends at the drop target's x and y, (0, -2).
                Assert.Equal(new Vector2(0, -2), (Vector2)d.transform.Find("Arm").position);
                // The FSM's append is played by rebuilding the cup from its current values plus
                // this dispenser's ingredient, leaving ColdCola then FruitOne.
                Pour(cup, cup.Values.Cast<SodaKidIngredient.IngredientName>().Append(d.Ingredient).ToArray());
            }

            // The FSM serves: the cup is the first recipe, so Fungus resumes at ReturnBlock; the kid reacts.
            Assert.Equal(0, done.ExecutionCount);
            fsm.SendEvent("SERVE");
            Assert.Equal(1, done.ExecutionCount);
            var reacted = false;
            // Wrap sets reacted once WaitForReaction ends, so RunUntil can see when the coroutine
            // has finished.
            helper.StartCoroutine(Wrap(helper.WaitForReaction(), () => reacted = true));
            var kidAnimator = GameObject.Find("Kid").GetComponent<Animator>();
            // The test sets showHand and fires Happy itself, then allows 1 s for the reaction.
            kidAnimator.SetBool("showHand", true);
            kidAnimator.SetTrigger("Happy");
            Assert.True(StandIn.RunUntil(() => reacted, 1f));
            Assert.True(kidAnimator.GetCurrentAnimatorStateInfo(0).IsName("HappyFace")); // the reaction has played out
            Assert.True(GameObject.Find("Hand").activeSelf);
        }

        /// <summary>
        /// Runs inner as a nested coroutine, then calls after once it has completed.
        /// </summary>
        static System.Collections.IEnumerator Wrap(System.Collections.IEnumerator inner, Action after)
        {
            // Yielding an IEnumerator from a coroutine makes Unity run it to its end before this
            // one resumes.
            yield return inner;
            after();
        }

        /// <summary>
        /// Checks the recipe predicates against the cup alone; the flowchart and FSM outs are
        /// discarded because no test step uses them.
        /// </summary>
        [Fact]
        public void SodaKidRecipeChecks()
        {
            var scene = Scene();
            var helper = SodaScene(scene, "Bug Creme", "Dr. Soda", "Cool Guy Juice", "Dr. Giggler", out _, out _, out var cup);
            scene.SetActive(true);
            // An anonymous object gives short aliases for the five enum values used below.
            var I = new { Cola = SodaKidIngredient.IngredientName.ColdCola, Fruit = SodaKidIngredient.IngredientName.FruitOne,
                Dr = SodaKidIngredient.IngredientName.DrSoda, Bug = SodaKidIngredient.IngredientName.BugCreme, Lemon = SodaKidIngredient.IngredientName.SickLemon };

            Assert.True(helper.CupEmpty());
            Assert.False(helper.BadFlavorCorrect()); // an empty cup is no flavour
            Assert.False(helper.FaveFlavorCorrect());
            Assert.False(helper.Choice1Correct());
            // Two Bug Creme units match BadFlavor "Bug Creme" but not FaveFlavor "Dr. Soda";
            // mixing in DrSoda below loses the bad-flavour match.
            Pour(cup, I.Bug, I.Bug);
            Assert.False(helper.CupEmpty());
            Assert.True(helper.BadFlavorCorrect());
            Assert.False(helper.FaveFlavorCorrect());
            Pour(cup, I.Bug, I.Dr);
            Assert.False(helper.BadFlavorCorrect());
            // Choice1 accepts fruit with cola, and rejects a second cola in place of fruit or an
            // added Lemon.
            Pour(cup, I.Fruit, I.Cola);
            Assert.True(helper.Choice1Correct());
            Pour(cup, I.Cola, I.Cola);
            Assert.False(helper.Choice1Correct());
            Pour(cup, I.Cola, I.Fruit, I.Lemon);
            Assert.False(helper.Choice1Correct());
            // Choice2 accepts these four; putting Lemon in place of Fruit fails both Choice2 and
            // LastCorrect.
            Pour(cup, I.Bug, I.Cola, I.Dr, I.Fruit);
            Assert.True(helper.Choice2Correct());
            Pour(cup, I.Bug, I.Cola, I.Dr, I.Lemon);
            Assert.False(helper.Choice2Correct());
            Assert.False(helper.LastCorrect());
            // LastCorrect accepts cola, Dr. Soda and fruit, and rejects the set with Bug Creme in
            // place of Dr. Soda.
            Pour(cup, I.Cola, I.Dr, I.Fruit);
            Assert.True(helper.LastCorrect()); // both recipes but the bad flavour
            Pour(cup, I.Cola, I.Bug, I.Fruit);
            Assert.False(helper.LastCorrect());
            // Ingredients stored by an FSM int array unbox to the enum as well.
            Pour(cup);
            // Filled with plain ints of the enum values; Choice1Correct must still read them as
            // ColdCola and FruitOne.
            cup.Resize(2); cup.Set(0, (int)I.Cola); cup.Set(1, (int)I.Fruit);
            Assert.True(helper.Choice1Correct());
        }

        // ---------------------------------------------------------------- Claw machine (J41)

        static string[] Names(FsmArray liveJunk) => liveJunk.objectReferences
            .Select(o => ((GameObject)o).GetComponent<PlayMakerFSM>().FsmVariables.FindFsmString("selectedSpriteName").Value).ToArray();

        /// <summary>
        /// Runs the three spawn rounds on one FSM, then ROUND1 and ROUND3 again after puzzle piece
        /// 1 is marked found, checking the count, names and set-up of the balls each time.
        /// </summary>
        [Fact]
        public void ClawMachineRoundsSpawnNamedJunkAndThePuzzlePieceUntilFound()
        {
            // The store is created first so MarkFoundPuzzlePiece can be called on it later in the
            // test.
            var store = Store();
            var scene = Scene();
            // Thirteen names, and each ball's sprite list is built from them in this order.
            var names = new[] { "Duck", "Boot", "Can", "Baman", "Piderman", "ClodStripe", "PuzzlePiece", "Sock", "Cup", "Ring", "Yoyo", "Fish", "Bone" };
            var root = Go("JunkRoot", scene);
            var zone = Go("SpawnZone", scene);
            // junkSpawnZone points at this 4 by 2 box.
            zone.AddComponent<BoxCollider2D>().size = new Vector2(4, 2);
            // The template sits outside the scene and inactive; each spawned ball must be active,
            // parented to JunkRoot, and have its own FSM holding the chosen name and sprite.
            var template = Go("JunkTemplate", null, typeof(SpriteRenderer));
            template.SetActive(false);
            var ballFsm = Fsm(template, "Idle");
            ballFsm.FsmVariables.Add(new FsmString("selectedSpriteName"));
            ballFsm.FsmVariables.Add(new FsmObject("selectedSprite"));
            StandIn.SetField(template.AddComponent<ClawMachineJunkBall>(), "sprites", names.Select(Sprite).ToArray());

            var game = Go("ClawGame", scene);
            var fsm = Fsm(game, "Idle");
            var resolver = game.AddComponent<ClawMachineNameResolver>();
            // Each round gets a state that runs its spawn method on entry and a global event of
            // its name in upper case, so ROUND2 enters Round2 from any state.
            foreach (var (state, spawn) in new (string, Action)[] { ("Round1", resolver.DoRound1Spawns), ("Round2", resolver.DoRound2Spawns), ("Round3", resolver.DoRound3Spawns) })
            {
                fsm.Fsm.AddState(state, new Call { Act = spawn });
                fsm.Fsm.AddGlobalTransition(state.ToUpperInvariant(), state);
            }
            fsm.FsmVariables.Add(new FsmGameObject("junkRoot") { Value = root });
            fsm.FsmVariables.Add(new FsmGameObject("junkSpawnZone") { Value = zone });
            fsm.FsmVariables.Add(new FsmGameObject("junkTemplate") { Value = template });
            // totalJunkCount 8 fixes the number of balls in every round, whatever the size of the
            // pool.
            fsm.FsmVariables.Add(new FsmInt("totalJunkCount") { Value = 8 });
            var liveJunk = fsm.FsmVariables.Add(new FsmArray("liveJunk") { ElementType = VariableType.GameObject });
            var liveCount = fsm.FsmVariables.Add(new FsmInt("liveJunkCount"));
            StandIn.SetField(resolver, "gameFSM", fsm);
            // Only Baman has a description: GetFullName returns it, and returns null for a name
            // without one.
            StandIn.SetField(resolver, "descriptions", new[] { new ClawMachineNameResolver.NameKVP { spriteName = "Baman", spriteDescription = "A Baman figure" } });
            StandIn.SetField(resolver, "round1Spawns", new[] { "Duck", "Boot" });
            StandIn.SetField(resolver, "round2Wants", new[] { "Can" });
            StandIn.SetField(resolver, "round2SpawnPool", new[] { "Sock", "Cup" });
            StandIn.SetField(resolver, "round3SpawnPool", new[] { "Sock", "Cup", "Ring", "Yoyo", "Fish", "Bone", "Duck" });
            scene.SetActive(true);
            StandIn.Step();

            fsm.SendEvent("ROUND1");
            // ROUND1 spawns inside SendEvent: 8 balls, the two round1Spawns first, and only those
            // two names throughout.
            Assert.Equal(8, liveJunk.Length);
            Assert.Equal(8, liveCount.Value);
            var round1 = liveJunk.objectReferences.Cast<GameObject>().ToArray();
            Assert.Equal(new[] { "Duck", "Boot" }, Names(liveJunk).Take(2));
            Assert.All(Names(liveJunk), n => Assert.Contains(n, new[] { "Duck", "Boot" }));
            Assert.All(round1, b =>
            {
                var v = b.GetComponent<PlayMakerFSM>().FsmVariables;
                Assert.True(b.activeSelf);
                Assert.Same(root.transform, b.transform.parent);
                Assert.Equal(v.FindFsmString("selectedSpriteName").Value, b.GetComponent<SpriteRenderer>().sprite.name);
                Assert.Same(b.GetComponent<SpriteRenderer>().sprite, v.FindFsmObject("selectedSprite").Value);
            });
            // SFXMasked is static on the ball class; it is set after round 1 spawns and cleared by
            // ReturningFromFlowchart.
            Assert.True(ClawMachineJunkBall.SFXMasked);
            resolver.ReturningFromFlowchart();
            Assert.False(ClawMachineJunkBall.SFXMasked);

            fsm.SendEvent("ROUND2");
            // One Step lets Unity carry out the deferred Destroy, after which the old balls
            // compare equal to null.
            StandIn.Step();
            Assert.All(round1, b => Assert.True(b == null)); // the old junk is destroyed
            Assert.Equal(8, liveJunk.Length);
            // Round 2 puts the wanted Can first and fills the other seven from its two-name pool.
            Assert.Equal("Can", Names(liveJunk)[0]);
            Assert.All(Names(liveJunk).Skip(1), n => Assert.Contains(n, new[] { "Sock", "Cup" }));

            // Round 3: the piece, the three named balls, then the pool up to the count, whether the piece spawns or not.
            fsm.SendEvent("ROUND3");
            // Still 8 balls, with four fixed names first and seven names in the pool.
            Assert.Equal(8, liveJunk.Length);
            Assert.Equal(new[] { "PuzzlePiece", "ClodStripe", "Baman", "Piderman" }, Names(liveJunk).Take(4));
            // After piece 1 is marked found, the repeat of round 3 leaves PuzzlePiece out; ROUND1
            // comes between so that the second ROUND3 enters Round3 from another state.
            store.MarkFoundPuzzlePiece(1);
            fsm.SendEvent("ROUND1");
            fsm.SendEvent("ROUND3");
            Assert.Equal(8, liveJunk.Length);
            Assert.Equal(new[] { "ClodStripe", "Baman", "Piderman" }, Names(liveJunk).Take(3));
            Assert.DoesNotContain("PuzzlePiece", Names(liveJunk));

            Assert.Equal("A Baman figure", resolver.GetFullName("Baman"));
            Assert.Null(resolver.GetFullName("Sock"));
        }

        // ---------------------------------------------------------------- Match inheritance (J42)

        [Fact]
        public void MatchInheritanceSiblingItemButtonPicksTheItemAndReactionsRecalculate()
        {
            // Two buttons named Prince-Lamp and Princess-Lamp sit 100 px above and below the
            // screen centre; a real click on each must set pickedItem to "Lamp" and move the
            // lamp's FSM.
            var scene = Scene();
            // The EventSystem sits outside the scene root, so it is active at once; the clicks
            // below need it.
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            var canvas = Go("Canvas", scene, typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
            // An overlay canvas puts the buttons' anchored positions in screen pixels around the
            // centre, which the click points below use.
            canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            var flowchart = Go("Flowchart", scene).AddComponent<Flowchart>();
            var picked = Var<StringVariable, string>(flowchart, "pickedItem", "");
            var prince = AddBlock(flowchart, "PrinceReactions");
            var princess = AddBlock(flowchart, "PrincessReactions");
            var game = Fsm(Go("MatchGame", scene), "Idle");
            int recalculations = 0;
            // Recalculate counts its entries and goes back to Idle on FINISHED, which Call's
            // Finish sends.
            game.Fsm.AddState("Recalculate", new Call { Act = () => recalculations++ });
            game.Fsm.AddGlobalTransition("RECALCULATE", "Recalculate");
            game.Fsm.AddTransition("Recalculate", "FINISHED", "Idle");
            // The lamp starts Unassigned; PRINCE and PRINCESS are global, so a second click can
            // switch it between them.
            var lamp = Fsm(Go("lamp", scene), "Unassigned", "Prince", "Princess");
            lamp.Fsm.AddGlobalTransition("PRINCE", "Prince");
            lamp.Fsm.AddGlobalTransition("PRINCESS", "Princess");
            var helper = Go("Helper", scene).AddComponent<MatchInheritanceHelper>();
            StandIn.SetField(helper, "flowchart", flowchart);
            StandIn.SetField(helper, "gameFSM", game);
            // The lamp object is the one whose FSM the clicks are expected to move.
            StandIn.SetField(helper, "itemRoots", new[] { lamp.gameObject });
            foreach (var (name, y) in new[] { ("Prince-Lamp", 100f), ("Princess-Lamp", -100f) })
            {
                var b = Go(name, canvas, typeof(RectTransform), typeof(Image), typeof(Button));
                var rt = (RectTransform)b.transform;
                // 200 by 60 buttons at y = +100 and -100 do not overlap, so each click hits only
                // one.
                rt.sizeDelta = new Vector2(200, 60);
                rt.anchoredPosition = new Vector2(0, y);
                StandIn.SetField(b.AddComponent<MatchInheritanceButton>(), "helper", helper);
            }
            scene.SetActive(true);
            StandIn.Step();

            // Clicking "Prince-Lamp" sets pickedItem and sends the lamp's FSM PRINCE.
            StandIn.Click(new Vector3(Screen.width / 2f, Screen.height / 2f + 100, 0));
            StandIn.RunFor(0.1f);
            Assert.Equal("Lamp", picked.Value);
            Assert.Equal("Prince", lamp.ActiveStateName);
            StandIn.Click(new Vector3(Screen.width / 2f, Screen.height / 2f - 100, 0));
            StandIn.RunFor(0.1f);
            Assert.Equal("Princess", lamp.ActiveStateName);

            // The FSM has a sibling react: the reactions block runs and the game recalculates.
            helper.SpeakPrinceLikes();
            helper.SpeakPrincessDislikes();
            // Each Speak call ran its own reactions block once and triggered one recalculation,
            // two in all, and the game ends back in Idle.
            Assert.Equal(1, prince.ExecutionCount);
            Assert.Equal(1, princess.ExecutionCount);
            Assert.Equal(2, recalculations);
            Assert.Equal("Idle", game.ActiveStateName);
        }

        // ---------------------------------------------------------------- Family tree (J43)

        class Tree
        {
            /// <summary>
            /// References to the parts of the family-tree scene that the tests drive or assert on.
            /// </summary>
            public NorlaNiaDataStore Store;
            public GameObject Scene;
            public FamilyTreeDetailView Card;
            public PlayMakerFSM Panner;
            public FamilyTreeHelper Helper;
            public Block Complete, Incomplete;
            public Camera Camera;
        }

        /// <summary>
        /// Builds the scene shared by both family-tree tests: store, camera, detail card, a panner
        /// FSM switched by ACTIVATE and DEACTIVATE, and a flowchart with the two exit blocks. Pegs
        /// and the helper's allPegs are added by each test before activation.
        /// </summary>
        static Tree TreeScene()
        {
            // A static of the game's: no peg is animating when the scene starts.
            FamilyTreePeg.SomeoneElseIsAnimating = false;
            var t = new Tree { Store = Store(), Scene = Scene() };
            // The camera carries the game's camera components and the MainCamera tag, and pegs get
            // it as their raycastCamera.
            var cam = Go("Main Camera", t.Scene, typeof(Camera), typeof(UnityStandardAssets.ImageEffects.PostEffectsBase), typeof(ZalnoFen.CameraAspectForcer), typeof(NorlaNiaGameCamera));
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0, 0, -10);
            t.Camera = cam.GetComponent<Camera>();
            // Orthographic at z = -10, facing the z = 0 plane where the pegs lie.
            t.Camera.orthographic = true;
            var cardGo = Go("DetailCard", t.Scene, typeof(RectTransform), typeof(CanvasGroup));
            t.Panner = Fsm(Go("CameraPanner", t.Scene), "Active", "Inactive");
            t.Panner.Fsm.AddTransition("Active", "DEACTIVATE", "Inactive");
            t.Panner.Fsm.AddTransition("Inactive", "ACTIVATE", "Active");
            t.Card = cardGo.AddComponent<FamilyTreeDetailView>();
            StandIn.SetField(t.Card, "cameraPanner", t.Panner);
            StandIn.SetField(t.Card, "renderTexture", new RenderTexture(320, 180, 0));
            StandIn.SetField(t.Card, "backing", Go("Backing", cardGo, typeof(RectTransform)).AddComponent<RawImage>());
            StandIn.SetField(t.Card, "medalImage", Go("Medal", cardGo, typeof(RectTransform)).AddComponent<Image>());
            StandIn.SetField(t.Card, "medalAnimator", Go("MedalAnim", cardGo).AddComponent<Animator>());
            // Each Text object is named after its field, so the tests can find it later with
            // GameObject.Find, such as "nameText".
            foreach (var f in new[] { "nameText", "ageText", "occupationText" })
                StandIn.SetField(t.Card, f, Go(f, cardGo, typeof(RectTransform)).AddComponent<Text>());
            var flowchart = Go("Flowchart", t.Scene).AddComponent<Flowchart>();
            t.Complete = AddBlock(flowchart, "Exit-Complete");
            t.Incomplete = AddBlock(flowchart, "Exit-Incomplete");
            t.Helper = Go("Helper", t.Scene).AddComponent<FamilyTreeHelper>();
            StandIn.SetField(t.Helper, "flowchart", flowchart);
            return t;
        }

        /// <summary>
        /// Builds a peg for one character at start, with home as its target position. Its one-state
        /// controller is the one the card's medal animator must share once the card shows.
        /// </summary>
        static FamilyTreePeg Peg(Tree t, CollectibleCharacter who, Vector3 start, Vector3 home)
        {
            var go = Go(who.ToString(), t.Scene, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D));
            go.transform.position = start;
            var medal = new AnimatorController();
            medal.AddState("Shine", 1f, true);
            AnimatorOn(go, medal);
            // The star child starts inactive; placing the peg shows it, and the card appears only
            // after it is hidden again.
            var star = Go("Star", go, typeof(Animator));
            star.SetActive(false);
            var peg = go.AddComponent<FamilyTreePeg>();
            StandIn.SetField(peg, "raycastCamera", t.Camera);
            StandIn.SetField(peg, "associatedCharacter", who);
            StandIn.SetField(peg, "starAnimator", star.GetComponent<Animator>());
            StandIn.SetField(peg, "targetPosition", home);
            StandIn.SetField(peg, "startingScale", Vector3.one);
            StandIn.SetField(peg, "dataStore", t.Store);
            StandIn.SetField(peg, "characterSprite", Sprite(who + "Portrait"));
            StandIn.SetField(peg, "characterName", who + " Lastname");
            StandIn.SetField(peg, "characterAge", "42");
            StandIn.SetField(peg, "characterOccupation", "Keeps the house");
            return peg;
        }

        /// <summary>Presses on the peg, drags to a world point and releases.</summary>
        static void Drag(FamilyTreePeg peg, Vector3 to)
        {
            // A Step after press, move and release gives the peg a separate frame for each.
            StandIn.MouseWorld(peg.transform.position);
            StandIn.MouseDown();
            StandIn.Step();
            StandIn.MouseWorld(to);
            StandIn.Step();
            StandIn.MouseUp();
            StandIn.Step();
        }

        /// <summary>
        /// Maria is unlocked and Clancy is not. Dropping Maria about 0.22 units from home, the
        /// square root of 0.2² + 0.1², places her, saves PortraitPlaced_Maria, and runs the star,
        /// snap and card steps in turn.
        /// </summary>
        [Fact]
        public void FamilyTreePegDroppedHomeIsPlacedStarredAndShownThenBackExits()
        {
            var t = TreeScene();
            t.Store.MarkPortraitUnlocked(CollectibleCharacter.Maria);
            var maria = Peg(t, CollectibleCharacter.Maria, new Vector3(-3, -2, 0), new Vector3(2, 1, 0));
            var clancy = Peg(t, CollectibleCharacter.Clancy, new Vector3(3, -2, 0), new Vector3(-2, 1, 0));
            StandIn.SetField(t.Helper, "allPegs", new[] { maria, clancy });
            t.Scene.SetActive(true);
            StandIn.Step();
            Assert.False(clancy.gameObject.activeSelf); // locked portraits are hidden
            // An unplaced peg starts under physics.
            Assert.False(maria.GetComponent<Rigidbody2D>().isKinematic);

            Drag(maria, new Vector3(2.2f, 1.1f, 0));
            Assert.True(maria.Placed);
            Assert.True(SaveDepot.Instance.GetPersistent("PortraitPlaced_Maria", false));
            var star = maria.transform.Find("Star").gameObject;
            Assert.True(star.activeSelf);
            Assert.False(t.Card.Visible); // the card waits for the star
            // Within 0.5 s she snaps to exactly (2, 1, 0).
            StandIn.RunFor(0.5f);
            Assert.Equal(new Vector3(2, 1, 0), maria.transform.localPosition);
            Assert.True(StandIn.RunUntil(() => t.Card.Visible, 1f));
            Assert.False(star.activeSelf);
            // Showing the card turns the panner off; dismissing it turns the panner back on.
            Assert.Equal("Inactive", t.Panner.ActiveStateName);
            Assert.Equal("Maria Lastname", GameObject.Find("nameText").GetComponent<Text>().text);
            // The medal animator shares the peg's own controller.
            Assert.Same(maria.Animator.runtimeAnimatorController, GameObject.Find("MedalAnim").GetComponent<Animator>().runtimeAnimatorController);
            StandIn.RunFor(0.6f);
            // After 0.6 s more the card is fully opaque.
            Assert.Equal(1f, t.Card.GetComponent<CanvasGroup>().alpha);

            // BackingClicked dismisses the card; after 0.6 s it no longer blocks and the panner is
            // Active again.
            t.Card.BackingClicked();
            StandIn.RunFor(0.6f);
            Assert.False(t.Card.Blocking);
            Assert.Equal("Active", t.Panner.ActiveStateName);

            t.Helper.OnBackClicked(); // Clancy is still to place (locked pegs count: commented as meant)
            // Back with a peg still unplaced runs Exit-Incomplete once and Exit-Complete not at
            // all.
            Assert.Equal(1, t.Incomplete.ExecutionCount);
            Assert.Equal(0, t.Complete.ExecutionCount);
        }

        /// <summary>
        /// Maria was placed on an earlier visit and Pat is unlocked but unplaced; the test covers
        /// the restore, a missed drop, blocking by the card, and the complete exit.
        /// </summary>
        [Fact]
        public void FamilyTreePlacementAndCompletionRules()
        {
            var t = TreeScene();
            t.Store.MarkPortraitUnlocked(CollectibleCharacter.Maria);
            t.Store.MarkPortraitUnlocked(CollectibleCharacter.Pat);
            t.Store.MarkPortraitPlaced(CollectibleCharacter.Maria);
            var maria = Peg(t, CollectibleCharacter.Maria, new Vector3(-3, -2, 0), new Vector3(2, 1, 0));
            var pat = Peg(t, CollectibleCharacter.Pat, new Vector3(3, -2, 0), new Vector3(-2, 1, 0));
            StandIn.SetField(t.Helper, "allPegs", new[] { maria, pat });
            t.Scene.SetActive(true);
            StandIn.Step();

            // A peg placed in an earlier visit sits home at once, kinematic and drawn above.
            Assert.Equal(new Vector3(2, 1, 0), maria.transform.localPosition);
            // The restored peg snaps home as the scene starts and is kinematic.
            Assert.True(maria.GetComponent<Rigidbody2D>().isKinematic);
            Assert.Equal(3, maria.SpriteRenderer.sortingOrder);

            // A drop far from home is not placed and falls back under physics.
            Drag(pat, new Vector3(0, 0, 0));
            // (0, 0, 0) is about 2.24 units from Pat's home (-2, 1, 0), the square root of 2² +
            // 1², too far to place her.
            Assert.False(pat.Placed);
            Assert.False(pat.GetComponent<Rigidbody2D>().isKinematic);

            // Clicking a placed peg opens its card at once; while it shows, no peg can be dragged.
            Drag(maria, maria.transform.position);
            // Dragging a placed peg back onto itself acts as a click: the card blocks at once and
            // the peg stays home.
            Assert.True(t.Card.Blocking);
            Assert.Equal(new Vector3(2, 1, 0), maria.transform.localPosition);
            // A drop exactly on Pat's home is refused while the card blocks.
            Drag(pat, new Vector3(-2, 1, 0));
            Assert.False(pat.Placed);
            // Back still checks completion while the card shows; Pat is unplaced, so Incomplete
            // runs.
            t.Helper.OnBackClicked();
            Assert.Equal(1, t.Incomplete.ExecutionCount);
            StandIn.RunFor(0.6f);
            // Dismiss closes the card directly; the 0.6 s waits on either side let it finish
            // opening and closing.
            t.Card.Dismiss();
            StandIn.RunFor(0.6f);

            // Once every peg is placed, Back takes the complete exit.
            Drag(pat, new Vector3(-2, 1, 0));
            // The same drop now places Pat, so every peg is placed.
            Assert.True(pat.Placed);
            t.Helper.OnBackClicked();
            Assert.Equal(1, t.Complete.ExecutionCount);
        }

        // ---------------------------------------------------------------- Art dealer (J44)

        static ArtDealerTarget Target(GameObject group, string name, float x)
        {
            // Each target sits at local x on its painting with a trigger box; its animator plays
            // CHECK-SR on Found and moves on to Done at exit time.
            var go = Go(name, group, typeof(SpriteRenderer), typeof(BoxCollider2D));
            go.transform.localPosition = new Vector3(x, 0, 0);
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            AnimatorOn(go, Controller(("Idle", "CHECK-SR", "Found"), ("CHECK-SR", "Done", null)));
            var target = go.AddComponent<ArtDealerTarget>();
            // The check sprite is named "Check", which the original painting's target must show at
            // the end.
            StandIn.SetField(target, "checkSprite", Sprite("Check"));
            return target;
        }

        /// <summary>
        /// Walks one round: brushes and magnifier set up, a hit on Hat that also marks its paired
        /// original, a miss that plays the X mark, a hit on Cat that finishes the group, and
        /// finally the original painting shown.
        /// </summary>
        [Fact]
        public void ArtDealerMagnifierFindsTargetsAndPairsUntilAllFound()
        {
            var scene = Scene();
            var cam = Go("Main Camera", scene, typeof(Camera), typeof(UnityStandardAssets.ImageEffects.PostEffectsBase), typeof(NorlaNiaGameCamera));
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0, 0, -10);
            cam.GetComponent<Camera>().orthographic = true;
            // A 6 by 3 box centred on the origin spans x -3 to 3 and y -1.5 to 1.5, so (0, 0) is
            // on the painting and (0, 3) is off it.
            var forgery = Go("Forgery", scene, typeof(BoxCollider2D));
            forgery.GetComponent<BoxCollider2D>().size = new Vector2(6, 3);
            var original = Go("Original", scene, typeof(BoxCollider2D));
            // The original sits 4 units up and stays hidden until the end.
            original.transform.position = new Vector3(0, 4, 0);
            var t1 = Target(forgery, "Hat", -2);
            var t2 = Target(forgery, "Cat", 2);
            var o1 = Target(original, "HatOriginal", -2);
            // Hat and HatOriginal point at each other, so finding one marks both; Cat has no pair.
            StandIn.SetField(t1, "associatedTarget", o1);
            StandIn.SetField(o1, "associatedTarget", t1);
            var group = forgery.AddComponent<ArtDealerTargetGroup>();
            original.AddComponent<ArtDealerTargetGroup>();
            original.SetActive(false);
            var pointer = Go("Pointer", scene, typeof(CircleCollider2D), typeof(Rigidbody2D));
            // A small kinematic trigger circle on layer Special1 that Aim moves to the mouse's
            // world point, so trigger contacts report what lies under the mouse.
            pointer.layer = LayerMask.NameToLayer("Special1");
            pointer.GetComponent<CircleCollider2D>().radius = 0.1f;
            pointer.GetComponent<CircleCollider2D>().isTrigger = true;
            pointer.GetComponent<Rigidbody2D>().isKinematic = true;

            var canvas = Go("Canvas", scene, typeof(RectTransform), typeof(Canvas));
            canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            var magGo = Go("Magnifier", canvas, typeof(RectTransform));
            var xMark = AnimatorOn(Go("XMark", magGo), Controller(("Wait", "Mark", "Go"), ("Mark", "Wait", null)));
            var magnifier = magGo.AddComponent<ArtDealerMagnifier>();
            StandIn.SetField(magnifier, "rootImage", magGo.AddComponent<Image>());
            StandIn.SetField(magnifier, "xMark", xMark);
            StandIn.SetField(magnifier, "canvas", canvas.GetComponent<Canvas>());
            // Four brushes: InitializeFor(2) shows two, and each FoundOne hides one.
            var brushes = Enumerable.Range(0, 4).Select(i => Go("Brush" + i, canvas)).ToArray();
            var ui = Go("UI", canvas).AddComponent<ArtDealerUI>();
            StandIn.SetField(ui, "brushes", brushes);
            scene.SetActive(true);
            StandIn.Step();
            Assert.False(magnifier.Visible);

            // The FSM starts the round: two brushes, the magnifier shown and following the mouse.
            ui.InitializeFor(2);
            Assert.Equal(2, brushes.Count(b => b.activeSelf));
            magnifier.Visible = true;
            // Moving the mouse by (120, -50) pixels must move the magnifier by the same amount on
            // the overlay canvas.
            StandIn.MouseMove(new Vector3(500, 400, 0));
            StandIn.Step();
            var at = magnifier.transform.position;
            StandIn.MouseMove(new Vector3(620, 350, 0));
            StandIn.Step();
            Assert.Equal(new Vector3(120, -50, 0), magnifier.transform.position - at);

            // A click: the FSM asks the group which target the pointer is over.
            ArtDealerTarget Aim(Vector2 world)
            {
                // Moves the mouse and places the pointer at the camera's mouse world point, then
                // steps once so trigger contacts update. It returns the target under the mouse
                // only when the group reports the mouse over the painting.
                StandIn.MouseWorld(world);
                pointer.transform.position = NorlaNiaGameCamera.Instance.MouseWorldPoint;
                StandIn.Step();
                return group.MouseOver ? group.GetTargetUnderMouse() : null;
            }
            // (-2.2, 0.1) lies within Hat's area around x = -2.
            Assert.Same(t1, Aim(new Vector2(-2.2f, 0.1f)));
            Assert.True(t1.MouseOver);
            // The test sets Found itself, then tells the UI one target was found.
            t1.Found = true;
            ui.FoundOne();
            Assert.True(o1.Found); // the pair is found with it
            StandIn.Step();
            // After one Step the found target's animation makes the group report someone
            // animating.
            Assert.True(group.SomeoneIsAnimating);
            Assert.False(group.AllFound);
            Assert.Equal(1, brushes.Count(b => b.activeSelf));

            // A miss over the painting runs the X mark.
            Assert.Null(Aim(new Vector2(0, 0)));
            // The miss is still over the painting, but no longer over Hat.
            Assert.True(group.MouseOver);
            Assert.False(t1.MouseOver);
            // The X mark runs and must end within 1.5 s, and Hat's animation has ended by then
            // too.
            magnifier.XMarkNoAnim();
            Assert.True(magnifier.MarkRunning);
            Assert.True(StandIn.RunUntil(() => !magnifier.MarkRunning, 1.5f));
            Assert.False(group.SomeoneIsAnimating);
            // (0, 3) is above the forgery's box, and Aim returns null there.
            Assert.Null(Aim(new Vector2(0, 3)));

            // (2, 0) lies at Cat's position.
            Assert.Same(t2, Aim(new Vector2(2, 0)));
            t2.Found = true;
            ui.FoundOne();
            // With both targets found the group is AllFound and no brush is left showing.
            Assert.True(group.AllFound);
            Assert.Equal(0, brushes.Count(b => b.activeSelf));

            // Showing the original: its found target shows the check, without animating.
            original.SetActive(true);
            // Activating the original wakes its target, which is already Found through the pair:
            // it shows the check sprite with its animator disabled, and its group reports
            // AllFound.
            Assert.False(o1.GetComponent<Animator>().enabled);
            Assert.Equal("Check", o1.GetComponent<SpriteRenderer>().sprite.name);
            Assert.True(original.GetComponent<ArtDealerTargetGroup>().AllFound);
        }
    }
}
