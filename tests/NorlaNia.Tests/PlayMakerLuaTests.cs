/*
 * Exercises the game's PlayMaker actions, FSM text substitution, FSM extension callers and Lua
 * layer by building FSMs and objects in code, advancing frames with StandIn and asserting on FSM
 * variables, active state names and StandIn.Log lines. Each test builds its own objects. Arr,
 * Sorted and Target are shared helpers: Arr adds typed array variables, Sorted orders results
 * whose order the tests do not rely on, and Target points actions at a chosen GameObject. The Lua
 * tests share MakeLua, which hands back the environment and the store. Where a state chains on to
 * Done or Wrong, the final active state name shows which events were sent.
 */
using System.Linq;
using Fungus;
using MoonSharp.Interpreter;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using NorlaNia.FSMActions;
using NorlaNia.FSMActions.ArraySet;
using NorlaNia.FSMActions.Ternary;
using UnityEngine;
using UnityEngine.UI;
using ZalnoFen.Lua;
using Xunit;

namespace NorlaNia.Tests
{
    /// <summary>
    /// Issue 5 (J15-J18): the PlayMaker actions run in code-built FSMs, FSM string substitution,
    /// PlayMakerFSMExtensions through the game's callers, and the Lua environment, store and actions.
    /// </summary>
    public class PlayMakerLuaTests : StandInTest
    {
        /// <summary>
        /// Adds a named array variable of the given element type to the FSM and returns what
        /// FsmVariables.Add gives back; the tests pass that value to actions and read it in
        /// asserts. With no values the array starts empty: Arr(fsm, "union", Int) gives an empty
        /// int array for an action to fill.
        /// </summary>
        static FsmArray Arr(PlayMakerFSM fsm, string name, VariableType type, params object[] values)
        {
            return fsm.FsmVariables.Add(new FsmArray(name) { ElementType = type, Values = values });
        }

        /// <summary>
        /// Set results carry no order the tests rely on, so they are compared sorted. OrderBy on
        /// object uses the default comparer, which works because each array holds one comparable
        /// type: a union read as [4,1,3,2] becomes [1,2,3,4].
        /// </summary>
        static object[] Sorted(FsmArray array) => array.Values.OrderBy(v => v).ToArray();

        /// <summary>
        /// SpecifyGameObject makes the action work on the given object rather than the FSM's owner;
        /// tests that pass a bare new FsmOwnerDefault() rely on the owner instead.
        /// </summary>
        static FsmOwnerDefault Target(GameObject go) =>
            new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = go };

        // J15: the set operations in one state, then the two comparisons branching on their events.
        [Fact]
        public void ArraySetActionsWriteResultsAndBranchOnComparisons()
        {
            var fsm = new GameObject("Sets").AddComponent<PlayMakerFSM>();
            var t = VariableType.Int;
            // a repeats 2 and c repeats 1, so both hold the set {1,2,3} with different counts,
            // which the two comparison states below tell apart.
            FsmArray a = Arr(fsm, "a", t, 1, 2, 2, 3), b = Arr(fsm, "b", t, 3, 4), c = Arr(fsm, "c", t, 3, 2, 1, 1);
            FsmArray union = Arr(fsm, "union", t), inter = Arr(fsm, "inter", t), diff = Arr(fsm, "diff", t),
                sym = Arr(fsm, "sym", t), cat = Arr(fsm, "cat", t);
            var equal = fsm.FsmVariables.Add(new FsmBool("equal"));
            // same starts true, so the False assert later proves ArrayContentsSame wrote false
            // rather than leaving the value alone.
            var same = fsm.FsmVariables.Add(new FsmBool("same") { Value = true });
            // All five actions run in one state on the same a and b, and each writes its own
            // destination, so their order does not matter here.
            fsm.Fsm.AddState("Ops",
                new ArraySetUnion { destination = union, setA = a, setB = b },
                new ArraySetIntersect { destination = inter, setA = a, setB = b },
                new ArraySetDifference { destination = diff, setA = a, setB = b },
                new ArraySetSymmetricDifference { destination = sym, setA = a, setB = b },
                new ArrayConcat { destination = cat, setA = a, setB = b });
            fsm.Fsm.AddState("Equals", new ArraySetEquals
            {
                setA = a, setB = c, storeBool = equal, isTrue = new FsmEvent("EQUAL"), isFalse = new FsmEvent("DIFFER")
            });
            fsm.Fsm.AddState("Contents", new ArrayContentsSame
            {
                setA = a, setB = c, storeBool = same, isTrue = new FsmEvent("SAME"), isFalse = new FsmEvent("NOT_SAME")
            });
            fsm.Fsm.AddState("Done");
            fsm.Fsm.AddState("Wrong");
            // Only EQUAL from Equals and then NOT_SAME from Contents lead to Done; any other event
            // lands in Wrong, and the last assert would catch that.
            fsm.Fsm.AddTransition("Ops", Fsm.FinishedEvent, "Equals");
            fsm.Fsm.AddTransition("Equals", "EQUAL", "Contents");
            fsm.Fsm.AddTransition("Equals", "DIFFER", "Wrong");
            fsm.Fsm.AddTransition("Contents", "SAME", "Wrong");
            fsm.Fsm.AddTransition("Contents", "NOT_SAME", "Done");

            // The asserts read the final state straight after this one step, so Ops, Equals and
            // Contents are all expected to run within it.
            StandIn.Step();

            // Worked: a as a set is {1,2,3} and b is {3,4}, giving union {1,2,3,4}, intersection
            // {3}, a minus b {1,2} and symmetric difference {1,2,4}.
            Assert.Equal(new object[] { 1, 2, 3, 4 }, Sorted(union));
            Assert.Equal(new object[] { 3 }, Sorted(inter));
            Assert.Equal(new object[] { 1, 2 }, Sorted(diff));
            Assert.Equal(new object[] { 1, 2, 4 }, Sorted(sym));
            // The concatenation is checked unsorted: a's order, then b's, with the duplicates
            // kept.
            Assert.Equal(new object[] { 1, 2, 2, 3, 3, 4 }, cat.Values);
            // [1,2,2,3] and [3,2,1,1] hold the same set but not the same counts.
            Assert.True(equal.Value);
            Assert.False(same.Value);
            Assert.Equal(new object[] { 3, 2, 1, 1 }, c.Values); // compared, not reordered
            Assert.Equal("Done", fsm.ActiveStateName);
        }

        // J15: copy, remove falsy, remove all (by an FSM variable's current value) and empty.
        [Fact]
        public void ArrayUtilityActionsCopyRemoveAndEmpty()
        {
            var dead = new GameObject("Dead");
            var alive = new GameObject("Alive");
            // Destroying dead and then stepping makes the reference compare equal to null under
            // Unity's overloaded equality before it goes into the objects array.
            Object.Destroy(dead);
            StandIn.Step();

            var fsm = new GameObject("Utilities").AddComponent<PlayMakerFSM>();
            // The empty string and the null both count as falsy and are dropped from the copy.
            var source = Arr(fsm, "source", VariableType.String, "x", "", "y", null, "x");
            var copy = Arr(fsm, "copy", VariableType.String);
            var numbers = Arr(fsm, "numbers", VariableType.Int, 3, 0, 3, 1);
            var objects = Arr(fsm, "objects", VariableType.GameObject, alive, dead, null);
            var flags = Arr(fsm, "flags", VariableType.Bool, true, false);
            var unwanted = fsm.FsmVariables.Add(new FsmInt("unwanted") { Value = 1 });
            // removeUnwanted is built while unwanted holds 1, and unwanted becomes 3 only
            // afterwards. The [0, 1] result shows the value is read when the action runs, not when
            // it is built.
            var removeUnwanted = new ArrayRemoveAll { array = numbers, value = new FsmVar(unwanted) };
            fsm.Fsm.AddState("Tidy",
                new ArrayCopyValues { destination = copy, source = source },
                new ArrayRemoveAllFalsy { array = copy },
                removeUnwanted,
                new ArrayRemoveAllFalsy { array = objects },
                new ArrayEmpty { array = flags });
            fsm.Fsm.AddState("Done");
            fsm.Fsm.AddTransition("Tidy", Fsm.FinishedEvent, "Done");
            unwanted.Value = 3;

            StandIn.Step();

            Assert.Equal("Done", fsm.ActiveStateName);
            Assert.Equal(new object[] { "x", "y", "x" }, copy.Values);
            // The source keeps all five entries, so the falsy removal touched only the copy.
            Assert.Equal(5, source.Length);
            // Worked: [3,0,3,1] without every 3 gives [0,1]. The 0 stays because ArrayRemoveAll
            // matches the value, not falsiness.
            Assert.Equal(new object[] { 0, 1 }, numbers.Values);
            // Both the destroyed object and the explicit null are removed, leaving only alive.
            Assert.Equal(new object[] { alive }, objects.Values);
            Assert.Equal(0, flags.Length);
        }

        // The rules the array actions rest on: type and none guards, empty arrays, counts, falsy values.
        [Fact]
        public void ArrayActionsGuardsEmptyArraysAndFalsyRules()
        {
            var fsm = new GameObject("Rules").AddComponent<PlayMakerFSM>();
            var ints = Arr(fsm, "ints", VariableType.Int, 1, 2);
            var words = Arr(fsm, "words", VariableType.String, "a");
            var result = Arr(fsm, "result", VariableType.Int, 9);
            var copied = Arr(fsm, "copied", VariableType.String, "keep");
            // UseVariable with no named variable makes this a none array, the input behind the
            // intersect's empty-set message below.
            var none = new FsmArray { UseVariable = true };
            FsmArray empty1 = Arr(fsm, "e1", VariableType.Int), empty2 = Arr(fsm, "e2", VariableType.Int);
            FsmArray twice1 = Arr(fsm, "t1", VariableType.Int, 1, 1, 2), twice2 = Arr(fsm, "t2", VariableType.Int, 1, 2, 2);
            var zeros = Arr(fsm, "zeros", VariableType.Int, 0, 5, 0, -1);
            var floats = Arr(fsm, "floats", VariableType.Float, 0f, 0.5f);
            var vectors = Arr(fsm, "vectors", VariableType.Vector3, Vector3.zero, Vector3.one);
            GameObject g1 = new GameObject("G1"), g2 = new GameObject("G2");
            FsmArray objs1 = Arr(fsm, "o1", VariableType.GameObject, g1, g2), objs2 = Arr(fsm, "o2", VariableType.GameObject, g2, g1);
            var objsSame = new FsmBool("os");
            FsmBool emptyEqual = new FsmBool("ee"), emptySame = new FsmBool("es"), twiceEqual = new FsmBool("te"),
                twiceSame = new FsmBool("ts") { Value = true }, untouched = new FsmBool("u") { Value = true };
            // Every guarded action logs and leaves its output alone, and the state still has to
            // finish so the FSM reaches Done.
            fsm.Fsm.AddState("Rules",
                new ArraySetUnion { destination = result, setA = ints, setB = words },
                new ArraySetIntersect { destination = result, setA = ints, setB = none },
                new ArrayCopyValues { destination = copied, source = ints },
                new ArraySetEquals { setA = ints, setB = words, storeBool = untouched, isFalse = new FsmEvent("X") },
                new ArraySetEquals { setA = empty1, setB = empty2, storeBool = emptyEqual },
                new ArrayContentsSame { setA = empty1, setB = empty2, storeBool = emptySame },
                new ArraySetEquals { setA = twice1, setB = twice2, storeBool = twiceEqual },
                new ArrayContentsSame { setA = twice1, setB = twice2, storeBool = twiceSame },
                new ArrayRemoveAllFalsy { array = zeros },
                new ArrayRemoveAllFalsy { array = floats },
                new ArrayRemoveAllFalsy { array = vectors },
                new ArrayContentsSame { setA = objs1, setB = objs2, storeBool = objsSame },
                new ArrayEmpty { array = null });
            fsm.Fsm.AddState("Done");
            fsm.Fsm.AddState("Wrong");
            fsm.Fsm.AddTransition("Rules", Fsm.FinishedEvent, "Done");
            fsm.Fsm.AddTransition("Rules", "X", "Wrong");

            StandIn.Step();

            Assert.Equal("Done", fsm.ActiveStateName);
            Assert.Equal(new object[] { 9 }, result.Values);
            Assert.Equal(new object[] { "keep" }, copied.Values);
            Assert.True(untouched.Value);
            // The four messages match the four guarded calls above: the int/string union, the none
            // intersect, the int-into-string copy and the int/string comparison.
            Assert.Contains(StandIn.Log, l => l.Contains("Different set types passed to set operation."));
            Assert.Contains(StandIn.Log, l => l.Contains("Empty set passed to set operation."));
            Assert.Contains(StandIn.Log, l => l.Contains("Different array types passed to array copy."));
            Assert.Contains(StandIn.Log, l => l.Contains("Different set types passed to set comparison."));
            Assert.True(emptyEqual.Value);
            Assert.True(emptySame.Value);
            Assert.True(twiceEqual.Value);
            Assert.False(twiceSame.Value);
            Assert.Equal(new object[] { 5, -1 }, zeros.Values);
            Assert.Equal(new object[] { 0.5f }, floats.Values);
            Assert.Equal(new object[] { Vector3.one }, vectors.Values);
            Assert.True(objsSame.Value);

            // Every frame: the operation and the comparison follow their sources after entry.
            var live = new GameObject("Live").AddComponent<PlayMakerFSM>();
            // liveA starts as [1]. On entry the union fills liveU with [1], and [1] against target
            // [2,1] is not the same contents.
            FsmArray liveA = Arr(live, "la", VariableType.Int, 1), liveU = Arr(live, "lu", VariableType.Int),
                target = Arr(live, "lt", VariableType.Int, 2, 1);
            var liveSame = live.FsmVariables.Add(new FsmBool("ls"));
            live.Fsm.AddState("Every", new ArraySetUnion { destination = liveU, setA = liveA, setB = liveA, everyFrame = true },
                new ArrayContentsSame { setA = liveA, setB = target, storeBool = liveSame, everyFrame = true });
            StandIn.Step();
            // liveA is replaced after entry. Only re-evaluation each frame can bring liveU to
            // [1,2] and make [1,2] match [2,1].
            liveA.Values = new object[] { 1, 2 };
            StandIn.Step();
            Assert.Equal(new object[] { 1, 2 }, Sorted(liveU));
            Assert.True(liveSame.Value);
        }

        // J16: the ternaries follow the FSM bool each time the state is entered, or each frame when asked.
        [Fact]
        public void TernaryActionsPickByTheFsmBool()
        {
            var fsm = new GameObject("Ternary").AddComponent<PlayMakerFSM>();
            var flag = fsm.FsmVariables.Add(new FsmBool("flag") { Value = true });
            var f = fsm.FsmVariables.Add(new FsmFloat("f"));
            var i = fsm.FsmVariables.Add(new FsmInt("i"));
            // The float pick runs every frame and the int picks run only on entry. The last int
            // pick has a null trueValue.
            fsm.Fsm.AddState("Pick",
                new TernaryFloat { booleanVar = flag, store = f, trueValue = 1.5f, falseValue = -2f, everyFrame = true },
                new TernaryInt { booleanVar = flag, store = i, trueValue = 7, falseValue = 9 },
                new TernaryInt { booleanVar = flag, store = i, trueValue = null, falseValue = 0 });
            // This self transition lets AGAIN re-enter Pick and run the entry-only actions again.
            fsm.Fsm.AddTransition("Pick", "AGAIN", "Pick");

            StandIn.Step();
            Assert.Equal(1.5f, f.Value);
            // i is 7 from the second action. The third action logs and writes nothing, so its
            // falseValue of 0 never lands.
            Assert.Equal(7, i.Value);
            Assert.Contains(StandIn.Log, l => l.Contains("Null variable in ternary op"));

            flag.Value = false;
            StandIn.Step();
            Assert.Equal(-2f, f.Value);
            // Once flag is false, f follows within a frame because of everyFrame, while i keeps 7
            // until the state is entered again.
            Assert.Equal(7, i.Value);
            fsm.SendEvent("AGAIN");
            // On re-entry the second action picks 9. The null-guarded action still writes nothing,
            // even though flag is false and its falseValue is set.
            Assert.Equal(9, i.Value);
        }

        // J16: the random actions draw from UnityEngine.Random (seeded), and the random wait sends its event after
        // the drawn time.
        [Fact]
        public void RandomActionsDrawFromTheSeededRandomAndWait()
        {
            // These draws follow the order the actions make them: float, circle, sphere, then the
            // wait. Reseeding with the same seed makes the actions repeat this sequence, so
            // reordering either side breaks the equality asserts.
            Random.InitState(42);
            float expectedFloat = Random.Range(2f, 5f);
            Vector2 expectedCircle = Random.insideUnitCircle * 3f;
            Vector3 expectedSphere = Random.insideUnitSphere * 0.5f;
            float expectedWait = Random.Range(0.5f, 1f);
            Random.InitState(42);

            var fsm = new GameObject("Random").AddComponent<PlayMakerFSM>();
            var number = fsm.FsmVariables.Add(new FsmFloat("number"));
            var circle = fsm.FsmVariables.Add(new FsmVector2("circle"));
            var sphere = fsm.FsmVariables.Add(new FsmVector3("sphere"));
            fsm.Fsm.AddState("Roll",
                new RandomFloatFromVector2 { range = new Vector2(2f, 5f), storeResult = number },
                new RandomInUnitCircle { storeResult = circle, radius = 3f },
                new RandomInUnitSphere { storeResult = sphere, radius = 0.5f });
            fsm.Fsm.AddState("Wait", new RandomWaitFromVector2 { range = new Vector2(0.5f, 1f), finishEvent = new FsmEvent("GO") });
            fsm.Fsm.AddState("After");
            fsm.Fsm.AddTransition("Roll", Fsm.FinishedEvent, "Wait");
            fsm.Fsm.AddTransition("Wait", "GO", "After");

            StandIn.Step();
            // The wait begins in the frame that Roll finishes, so the elapsed time is measured
            // from here.
            float start = Time.time;
            Assert.Equal(expectedFloat, number.Value);
            Assert.InRange(number.Value, 2f, 5f);
            Assert.Equal(expectedCircle, circle.Value);
            Assert.True(circle.Value.magnitude <= 3f);
            Assert.Equal(expectedSphere, sphere.Value);
            Assert.Equal("Wait", fsm.ActiveStateName);

            Assert.True(StandIn.RunUntil(() => fsm.ActiveStateName == "After", 2f));
            // The drawn wait is allowed one 1/60 s frame of slack either side.
            Assert.InRange(Time.time - start, expectedWait - 1f / 60f, expectedWait + 1f / 60f);
        }

        // J16: pick a point in a BoxCollider2D, read the ambient light, set an audio play state and the cursor.
        [Fact]
        public void SceneActionsPickPositionAmbientAudioAndCursor()
        {
            var area = new GameObject("Area");
            area.transform.position = new Vector3(10f, -2f, 0f);
            // Worked: centre (10,-2) with size 4 by 2 gives bounds x from 8 to 12 and y from -3 to
            // -1, the ranges asserted below.
            area.AddComponent<BoxCollider2D>().size = new Vector2(4f, 2f);
            var speaker = new GameObject("Speaker").AddComponent<AudioSource>();
            // Ten seconds of mono at 44100 Hz, so the clip is still playing when checked.
            speaker.clip = AudioClip.Create("hum", 44100 * 10, 1, 44100, false);
            var cursorObject = new GameObject("Cursor");
            var cursorImage = new GameObject("CursorImage").AddComponent<Image>();
            cursorImage.transform.SetParent(cursorObject.transform);
            var cursor = cursorObject.AddComponent<CursorManager>();
            StandIn.SetField(cursor, "cursorImage", cursorImage);
            cursor.enabled = false; // only its visibility is touched here
            RenderSettings.ambientLight = new Color(0.3f, 0.2f, 0.1f);

            var fsm = area.AddComponent<PlayMakerFSM>();
            var position = fsm.FsmVariables.Add(new FsmVector2("position"));
            var x = fsm.FsmVariables.Add(new FsmFloat("x"));
            var y = fsm.FsmVariables.Add(new FsmFloat("y"));
            var ambient = fsm.FsmVariables.Add(new FsmColor("ambient"));
            // The empty owner default points the picker at area itself, which holds the collider.
            fsm.Fsm.AddState("Show",
                new PickPositionInBoxCollider2DBoundaries { gameObject = new FsmOwnerDefault(), position = position, x = x, y = y },
                new GetAmbientLight { ambientColor = ambient, everyFrame = true },
                new SetAudioPlayState { gameObject = Target(speaker.gameObject), playingState = true },
                new SetCursorManagerVisibility { visibleState = false });
            fsm.Fsm.AddState("Quiet",
                new SetAudioPlayState { gameObject = Target(speaker.gameObject), playingState = false },
                new SetCursorManagerVisibility());
            fsm.Fsm.AddTransition("Show", "QUIET", "Quiet");

            StandIn.Step();
            Assert.InRange(position.Value.x, 8f, 12f);
            Assert.InRange(position.Value.y, -3f, -1f);
            Assert.Equal(position.Value, new Vector2(x.Value, y.Value));
            Assert.Equal(new Color(0.3f, 0.2f, 0.1f), ambient.Value);
            Assert.True(speaker.isPlaying);
            Assert.False(cursor.Visible);

            // Only everyFrame lets ambient follow this change without the state being re-entered.
            RenderSettings.ambientLight = Color.red;
            StandIn.Step();
            Assert.Equal(Color.red, ambient.Value);

            fsm.SendEvent("QUIET");
            Assert.False(speaker.isPlaying);
            Assert.True(cursor.Visible);
        }

        // J16: the Physics2D actions of RhythmGameController.cs on a free body, a hinge and a target joint.
        [Fact]
        public void PhysicsActionsSpinMotorAndPull()
        {
            var spinner = new GameObject("Spinner").AddComponent<Rigidbody2D>();
            spinner.gravityScale = 0f;
            spinner.angularDrag = 5f; // everyFrame holds the velocity against the drag
            var wheel = new GameObject("Wheel").AddComponent<Rigidbody2D>();
            var hinge = wheel.gameObject.AddComponent<HingeJoint2D>();
            var puller = new GameObject("Puller").AddComponent<Rigidbody2D>();
            puller.gravityScale = 0f;
            var joint = puller.gameObject.AddComponent<TargetJoint2D>();

            var fsm = new GameObject("Rig").AddComponent<PlayMakerFSM>();
            // Only the angular velocity is reapplied each frame; the motor and the joint target
            // are set once, on entry.
            fsm.Fsm.AddState("Go",
                new SetAngularVelocity2D { gameObject = Target(spinner.gameObject), velocity = 90f, everyFrame = true },
                new SetHingeJoint2DMotor { gameObject = Target(wheel.gameObject), useMotor = true, motorSpeed = 180f },
                new SetTargetJoint2DTarget { gameObject = Target(puller.gameObject), target = new Vector2(3f, 4f) });

            StandIn.RunFor(1f);

            // At 90 degrees per second for 1 s the ideal angle is 90; the range down to 80 leaves
            // room for drag acting between frames.
            Assert.InRange(spinner.transform.eulerAngles.z, 80f, 90f);
            Assert.True(hinge.useMotor);
            Assert.Equal(180f, hinge.motor.motorSpeed);
            Assert.Equal(10000f, hinge.motor.maxMotorTorque); // None keeps the joint's value
            // The motor turns at 180 degrees per second for one second, half a turn. The last
            // argument compares to zero decimal places.
            Assert.Equal(180f, wheel.transform.eulerAngles.z, 0);
            Assert.Equal(new Vector2(3f, 4f), joint.target);
            // With gravity off, the target joint is expected to pull the body within 0.1 of (3,4)
            // in that second.
            Assert.True((puller.position - new Vector2(3f, 4f)).magnitude < 0.1f);
        }

        // Error paths of the J16 actions: no collider, no audio source, no cursor manager; a zero wait goes on at once.
        [Fact]
        public void OtherActionsMissingTargetsAndZeroWait()
        {
            // Bare has no collider, audio source or cursor manager, and the empty owner defaults
            // resolve to it.
            var fsm = new GameObject("Bare").AddComponent<PlayMakerFSM>();
            var position = fsm.FsmVariables.Add(new FsmVector2("position") { Value = Vector2.one });
            fsm.Fsm.AddState("Try",
                new PickPositionInBoxCollider2DBoundaries { gameObject = new FsmOwnerDefault(), position = position, x = 0f, y = 0f },
                new SetAudioPlayState { gameObject = new FsmOwnerDefault(), playingState = true },
                new SetCursorManagerVisibility { visibleState = false },
                new RandomWaitFromVector2 { range = Vector2.zero, finishEvent = new FsmEvent("NOW") });
            fsm.Fsm.AddState("After");
            fsm.Fsm.AddTransition("Try", "NOW", "After");

            StandIn.Step();

            Assert.Equal("After", fsm.ActiveStateName);
            // With no collider the picker leaves position at its starting (1,1).
            Assert.Equal(Vector2.one, position.Value);
            Assert.Contains(StandIn.Log, l => l.StartsWith("Error:") && l.Contains("No BoxCollider2D given to bounds picker in Try"));
            Assert.Contains(StandIn.Log, l => l.Contains("Missing component: UnityEngine.AudioSource on: Bare"));
            Assert.Contains(StandIn.Log, l => l.Contains("No CursorManager instance available!"));
        }

        // J17: a Say command's text gets {$Var} from the FSM of an enabled FSMStringSubstituter; unknown names stay.
        [Fact]
        public void SayTextIsSubstitutedFromFsmVariables()
        {
            // The dialog gives the Say command somewhere to write, and StoryText is read back from
            // it.
            var dialog = new GameObject("SayDialog").AddComponent<SayDialog>();
            var holder = new GameObject("Dealer");
            var fsm = holder.AddComponent<PlayMakerFSM>();
            fsm.FsmVariables.Add(new FsmString("name") { Value = "Gary" });
            fsm.FsmVariables.Add(new FsmInt("round") { Value = 3 });
            // The substituter sits on the same object as the FSM whose variables fill the text.
            var substituter = holder.AddComponent<FSMStringSubstituter>();

            var flowchart = new GameObject("Flowchart").AddComponent<Flowchart>();
            var say = flowchart.gameObject.AddComponent<Say>();
            say.SetStandardText("{$name}: round {$round}, {$round} of {$rounds}");
            // Without a click wait the block can end on its own, so RunUntil can see it stop
            // executing.
            StandIn.SetField(say, "waitForClick", false);
            var block = flowchart.gameObject.AddComponent<Block>();
            block.BlockName = "Talk";
            block.CommandList.Add(say);

            flowchart.ExecuteBlock("Talk");
            Assert.True(StandIn.RunUntil(() => !flowchart.HasExecutingBlocks(), 10f));
            // Worked: {$name} becomes Gary, both {$round} become 3, and {$rounds}, with no
            // variable of that name, is left as written.
            Assert.Equal("Gary: round 3, 3 of {$rounds}", dialog.StoryText);

            // With the substituter disabled, the same text comes through unchanged.
            substituter.enabled = false;
            flowchart.ExecuteBlock("Talk");
            Assert.True(StandIn.RunUntil(() => !flowchart.HasExecutingBlocks(), 10f));
            Assert.Equal("{$name}: round {$round}, {$round} of {$rounds}", dialog.StoryText);
        }

        // J17: the extension helpers as the game calls them: the character creator's buttons step the FSM's
        // indices (GetIntValue) and the park map watcher writes its FSM bool (TrySetBoolValue).
        [Fact]
        public void FsmExtensionsDriveCreatorIndicesAndWatcherBool()
        {
            var creatorObject = new GameObject("Customize");
            var creatorFsm = creatorObject.AddComponent<PlayMakerFSM>();
            var colorIndex = creatorFsm.FsmVariables.Add(new FsmInt("colorIndex") { Value = 2 });
            creatorFsm.FsmVariables.Add(new FsmInt("colorCount") { Value = 3 });
            // Worked start: colorIndex 2 of colorCount 3, and spriteIndex 0 of lineSpriteCount 2.
            var spriteIndex = creatorFsm.FsmVariables.Add(new FsmInt("spriteIndex") { Value = 0 });
            creatorFsm.FsmVariables.Add(new FsmInt("lineSpriteCount") { Value = 2 });
            var creator = creatorObject.AddComponent<CharacterCreatorCustomizeRoot>();

            // Next steps colour 2 to 0, wrapping at the count of 3, and sprite 0 to 1.
            creator.Next();
            Assert.Equal((0, 1), (colorIndex.Value, spriteIndex.Value));
            // Previous steps colour 0 back to 2, wrapping below zero, and sprite 1 back to 0.
            creator.Previous();
            Assert.Equal((2, 0), (colorIndex.Value, spriteIndex.Value));

            var parkObject = new GameObject("Park");
            var parkFsm = parkObject.AddComponent<PlayMakerFSM>();
            parkFsm.FsmName = "ParkControl";
            var free = parkFsm.FsmVariables.Add(new FsmBool("mapFree"));
            // The object is inactive while the watcher is added and its fields are set, so the
            // watcher only starts up after fsmName and booleanVarName are in place.
            parkObject.SetActive(false);
            var watcher = parkObject.AddComponent<ParkMapWatcher>();
            StandIn.SetField(watcher, "fsmName", "ParkControl");
            StandIn.SetField(watcher, "booleanVarName", "mapFree");
            parkObject.SetActive(true);
            StandIn.Step();
            // mapFree starts false, so true shows the watcher found the FSM by its name and wrote
            // the bool.
            Assert.True(free.Value);
        }

        // The scene's Lua objects: the global store first, then the environment with Fungus's LuaUtils.
        static DebuggableLuaEnvironment MakeLua(out NorlaNiaLuaStore store)
        {
            store = new GameObject("LuaStore").AddComponent<NorlaNiaLuaStore>();
            var envObject = new GameObject("LuaEnvironment");
            // LuaUtils is added to the environment's own object; the store sits on a separate one.
            var env = envObject.AddComponent<DebuggableLuaEnvironment>();
            envObject.AddComponent<LuaUtils>();
            return env;
        }

        // J18: a string and a file (TextAsset) run, a syntax and a runtime error are reported decorated with the
        // source listed, and a function runs as a coroutine across frames.
        [Fact]
        public void LuaEnvironmentRunsStringFileErrorsAndCoroutine()
        {
            var env = MakeLua(out var store);
            DynValue result = null;
            bool done = false;

            // A run without a coroutine calls back before DoLuaString returns, so result can be
            // read right away. The chunk also writes through the store global.
            env.DoLuaString("store.greeting = 'hi'\nreturn 1 + 2", "inline", false, r => result = r);
            Assert.Equal(3, result.Number);
            Assert.Equal("hi", store.GetString("greeting"));

            env.RunLuaFile(new TextAsset("return store.greeting .. ' there'") { name = "file" }, false, r => result = r);
            Assert.Equal("hi there", result.String);

            // A syntax error still calls the callback, with null. The error is logged with the
            // chunk name, the position and a numbered listing of the source.
            env.DoLuaString("x = = 1", "broken", false, r => { done = true; result = r; });
            Assert.True(done);
            Assert.Null(result);
            Assert.Contains(StandIn.Log, l => l.StartsWith("Error: broken:(1,") && l.Contains("1: x = = 1"));

            env.DoLuaString("local t = nil\nreturn t.x", "crash", false, r => result = r);
            Assert.Null(result);
            Assert.Contains(StandIn.Log, l => l.StartsWith("Error: crash:(2,") && l.Contains("2: return t.x"));

            // done is reset so that only the coroutine's completion can set it.
            done = false;
            env.DoLuaString("for i = 1, 3 do store.n = i coroutine.yield() end\nreturn 'done'", "co", true, r =>
            {
                done = true;
                result = r;
            });
            // The first resume runs inside the call, up to the first yield, so n is 1 before any
            // frame passes.
            Assert.Equal(1, store.GetInt("n"));
            StandIn.Step();
            // One step resumes the coroutine once more: n becomes 2 and the callback has not run
            // yet.
            Assert.Equal(2, store.GetInt("n"));
            Assert.False(done);
            Assert.True(StandIn.RunUntil(() => done, 1f));
            Assert.Equal(3, store.GetInt("n"));
            // After the third yield is resumed, the loop ends and the callback receives the
            // returned 'done'.
            Assert.Equal("done", result.String);
        }

        // J18: GlobalLuaStore/NorlaNiaLuaStore typed get/set round trips, seen from Lua too, and a
        // DebuggableLuaScript executed (as a Fungus event or button would).
        [Fact]
        public void LuaStoreTypedRoundTripsAndLuaScript()
        {
            var env = MakeLua(out var store);
            // The same component is reached through both Instance properties.
            Assert.Same(store, NorlaNiaLuaStore.Instance);
            Assert.Same(store, GlobalLuaStore.Instance);

            store.SetBool("lit", true);
            store.SetInt("count", 4);
            store.SetFloat("speed", 0.25f);
            store.SetString("who", "Gary");
            Assert.Equal(true, store.GetBool("lit"));
            Assert.Equal(4, store.GetInt("count"));
            Assert.Equal(0.25f, store.GetFloat("speed"));
            Assert.Equal("Gary", store.GetString("who"));
            // A missing key gives null when no default is passed, and the default when one is.
            Assert.Null(store.GetBool("missing"));
            Assert.False(store.GetBool("missing", false));
            Assert.Equal(-1, store.GetInt("missing", -1));
            Assert.Equal(1.5f, store.GetFloat("missing", 1.5f));
            Assert.Equal("none", store.GetString("missing", "none"));

            var scriptObject = new GameObject("Script");
            // The object stays inactive while the script's private fields are set, as with the
            // park watcher above.
            scriptObject.SetActive(false);
            var script = scriptObject.AddComponent<DebuggableLuaScript>();
            StandIn.SetField(script, "luaEnvironment", env);
            // Worked: count 4 times speed 0.25 is 1, which is then joined with a space and who to
            // give "1 Gary".
            StandIn.SetField(script, "luaFile", new TextAsset("store.total = store.count * store.speed .. ' ' .. store.who") { name = "sum" });
            StandIn.SetField(script, "runAsCoroutine", false);
            scriptObject.SetActive(true);
            script.OnExecute();
            // total was written by Lua and reads back as a string through the typed getter.
            Assert.Equal("1 Gary", store.GetString("total"));
            Assert.True(store.HasKey("total"));

            // Clear empties every key, so count, set earlier, now reads null as well.
            store.Clear();
            Assert.False(store.HasKey("total"));
            Assert.Null(store.GetInt("count"));
        }

        // J18: the Lua FSM actions: SetLuaFloat writes the store, RunLuaFile waits for its coroutine to end before
        // the state finishes, RunLuaString runs under the owner's name.
        [Fact]
        public void LuaFsmActionsSetFloatRunFileAndString()
        {
            // Only the store is kept; the Lua actions are not handed the environment.
            MakeLua(out var store);
            var fsm = new GameObject("Stage").AddComponent<PlayMakerFSM>();
            var speed = fsm.FsmVariables.Add(new FsmFloat("speed") { Value = 1.5f });
            // The file yields three times, then writes speed times 2. speed comes from the Set
            // state.
            var file = new TextAsset("for i = 1, 3 do coroutine.yield() end\nstore.fileDone = store.speed * 2") { name = "stage" };
            fsm.Fsm.AddState("Set", new SetLuaFloat { variableName = "speed", setValue = speed });
            fsm.Fsm.AddState("File", new RunLuaFile { luaFile = file });
            fsm.Fsm.AddState("String", new RunLuaString { luaCode = "store.stringRan = true\nerror('oops')" });
            fsm.Fsm.AddState("Done");
            fsm.Fsm.AddTransition("Set", Fsm.FinishedEvent, "File");
            fsm.Fsm.AddTransition("File", Fsm.FinishedEvent, "String");
            fsm.Fsm.AddTransition("String", Fsm.FinishedEvent, "Done");

            // One step runs Set, which writes 1.5 to the store, and enters File. Its coroutine is
            // still waiting, so fileDone is unset.
            StandIn.Step();
            Assert.Equal(1.5f, store.GetFloat("speed"));
            Assert.Equal("File", fsm.ActiveStateName);
            Assert.Null(store.GetFloat("fileDone"));

            Assert.True(StandIn.RunUntil(() => fsm.ActiveStateName == "Done", 1f));
            // Worked: 1.5 times 2 is 3.
            Assert.Equal(3f, store.GetFloat("fileDone"));
            Assert.Equal(true, store.GetBool("stringRan"));
            Assert.Contains(StandIn.Log, l => l.StartsWith("Error: Stage.lua:(2,") && l.Contains("oops"));
        }

        // The rules the Lua jobs rest on: the store's casts, one store only, and the actions' and environment's
        // error paths (no file, no store, an error inside a coroutine).
        [Fact]
        public void LuaStoreCastsAndErrorPaths()
        {
            var env = MakeLua(out var store);
            // Lua numbers and strings set from a script are read back through the typed getters to
            // show how each converts.
            env.DoLuaString("store.zero = 0 store.half = 2.5 store.text = '7' store.word = 'abc'", "casts", false);
            // The numeric 0 reads back as true.
            Assert.Equal(true, store.GetBool("zero"));
            // 2.5 truncates to 2, "7" parses to 7, and "abc" parses as neither an int nor a float,
            // so both reads give null.
            Assert.Equal(2, store.GetInt("half"));
            Assert.Equal(7, store.GetInt("text"));
            Assert.Null(store.GetInt("word"));
            Assert.Null(store.GetFloat("word"));
            Assert.False(store.HasKey("1"));

            // A second store is gone after one step, and the first remains the Instance.
            var second = new GameObject("SecondStore");
            second.AddComponent<NorlaNiaLuaStore>();
            StandIn.Step();
            Assert.True(second == null);
            Assert.Same(store, NorlaNiaLuaStore.Instance);

            DynValue result = DynValue.Nil;
            bool done = false;
            // A null file runs nothing and calls back with null at once.
            env.RunLuaFile(null, false, r => { done = true; result = r; });
            Assert.True(done);
            Assert.Null(result);

            done = false;
            env.DoLuaString("coroutine.yield(5)\nerror('late')", "late", true, r => { done = true; result = r; });
            Assert.True(StandIn.RunUntil(() => done, 1f));
            Assert.Equal(5, result.Number);
            Assert.Contains(StandIn.Log, l => l.StartsWith("Error: late:(2,") && l.Contains("1: coroutine.yield(5)"));

            var fsm = new GameObject("Stage").AddComponent<PlayMakerFSM>();
            // A plain LuaEnvironment, not the debuggable one, run without a coroutine, still logs
            // in the chunk:(line, form.
            var plainFile = new RunLuaFile
            {
                luaFile = new TextAsset("error('plain')") { name = "plain" },
                luaEnvironment = new GameObject("Plain").AddComponent<LuaEnvironment>(),
                runAsCoroutine = false
            };
            // An empty RunLuaFile and an empty RunLuaString share the state with plainFile. All
            // three log, and the state still finishes to Done.
            fsm.Fsm.AddState("Run", new RunLuaFile(), new RunLuaString(), plainFile);
            fsm.Fsm.AddState("Done");
            fsm.Fsm.AddTransition("Run", Fsm.FinishedEvent, "Done");
            StandIn.Step();
            Assert.Equal("Done", fsm.ActiveStateName);
            Assert.Contains(StandIn.Log, l => l.Contains("Lua script missing!"));
            Assert.Contains(StandIn.Log, l => l.Contains("No lua script provided!"));
            Assert.Contains(StandIn.Log, l => l.StartsWith("Error: plain.lua:(1,"));

            // Once the store's object is destroyed, SetLuaFloat has nowhere to write.
            Object.Destroy(store.gameObject);
            StandIn.Step();
            var setter = new GameObject("Setter").AddComponent<PlayMakerFSM>();
            // Both setters run without a store, one naming a variable and one leaving it empty,
            // and each is expected to log its own message.
            setter.Fsm.AddState("Set", new SetLuaFloat { variableName = "x", setValue = 1f }, new SetLuaFloat { variableName = "", setValue = 1f });
            StandIn.Step();
            Assert.Contains(StandIn.Log, l => l.Contains("SetLuaFloat could not resolve GlobalLuaStore"));
            Assert.Contains(StandIn.Log, l => l.Contains("No variable name provided to SetLuaFloat."));
        }
    }
}
