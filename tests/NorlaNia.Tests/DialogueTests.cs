/*
 * Runs the dialogue layer end to end inside scenes built through the StandIn helpers: Fungus
 * blocks of say, wait, clear, character-image and hide commands, the say dialog, the log roll and
 * a menu dialog. Each test calls Load with a builder that runs inside the freshly loaded scene. It
 * then starts a block with ExecuteBlock and advances simulated time with RunFor or RunUntil,
 * clicking where a command waits. Load stores the scene objects in fields, so assertions can read
 * the story text, the speaker name and the log roll's active lines.
 * CommandExtensions.RunningCommandCount is a static count of tracked commands that the tests check
 * after fades, waits and scene changes.
 */
using System;
using System.Linq;
using Fungus;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZalnoFen;
using ZalnoFen.StateMachine.VN;
using ZalnoFen.UI;
using UnityEngine.EventSystems;

namespace NorlaNia.Tests
{
    /// <summary>
    /// Dialogue jobs (J9-J12): ZalnoFen commands in Fungus blocks, the say dialog with its
    /// DiscreteCommandListener, the log roll, character actors and the menu dialog.
    /// </summary>
    public class DialogueTests : StandInTest
    {
        /// <summary>
        /// Set by the scene builder inside Load and null until Load has run; each test reads them
        /// only after Load returns.
        /// </summary>
        Flowchart flowchart;
        SayDialog dialog;
        Text storyText;
        Transform logLines;
        VNLogRollState logRoll;

        /// <summary>
        /// Builds the scene: a flowchart, the say dialog as its prefab holds it (dialog, writer,
        /// dialog input and the DiscreteCommandListener on one object), the log roll as GlobalUI
        /// holds it, plus whatever extra builds. A scene change comes first, which (as in the game)
        /// clears the running-command tracking.
        /// </summary>
        void Load(Action extra = null)
        {
            StandIn.RegisterScene("DlgBefore", s => { });
            StandIn.LoadSceneNow("DlgBefore");
            // The builder runs during the LoadSceneNow call below, so the fields and anything the
            // extra action creates exist once Load returns.
            StandIn.RegisterScene("Dlg", s =>
            {
                flowchart = new GameObject("Flowchart").AddComponent<Flowchart>();

                // The writer is pointed at the same Text the dialog writes into, so text that is
                // written appears in storyText, which the tests compare against.
                var sd = new GameObject("SayDialog");
                sd.AddComponent<CanvasGroup>();
                dialog = sd.AddComponent<SayDialog>();
                var writer = sd.AddComponent<Writer>();
                sd.AddComponent<DialogInput>();
                sd.AddComponent<DiscreteCommandListener>();
                storyText = UI<Text>("StoryText", sd.transform);
                StandIn.SetField(dialog, "nameText", UI<Text>("NameText", sd.transform));
                StandIn.SetField(dialog, "storyText", storyText);
                StandIn.SetField(writer, "targetTextObject", storyText.gameObject);

                // The log roll sits at the scene root with a ScrollRect whose content is Lines;
                // that transform is where the tests read logged lines.
                var log = UI("LogRollState", null);
                log.gameObject.AddComponent<CanvasGroup>();
                logRoll = log.gameObject.AddComponent<VNLogRollState>();
                var scroll = UI<ScrollRect>("Scroll", log);
                logLines = UI("Lines", scroll.transform);
                scroll.content = (RectTransform)logLines;
                var template = UI<Text>("LineTemplate", log);
                // The template is kept inactive and outside Lines, so LogLines never counts it as
                // a logged line.
                template.gameObject.SetActive(false);
                StandIn.SetField(logRoll, "textLinePrefabTemplate", template.gameObject);
                StandIn.SetField(logRoll, "putTheTextLinesHere", logLines);
                StandIn.SetField(logRoll, "scrollRect", scroll);

                extra?.Invoke();
            });
            StandIn.LoadSceneNow("Dlg");
        }

        /// <summary>
        /// A RectTransform is created up front so UI components can go on the object; a null parent
        /// leaves it at the scene root, and worldPositionStays false keeps its local layout values.
        /// </summary>
        static Transform UI(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.transform;
        }

        static T UI<T>(string name, Transform parent) where T : Component
        {
            return UI(name, parent).gameObject.AddComponent<T>();
        }

        /// <summary>A command on the flowchart's object with its serialized fields set.</summary>
        T Cmd<T>(params object[] fields) where T : Command
        {
            // The arguments are read as name, value pairs: Cmd<SayCommand>("storyText", "Bye.",
            // "waitForClick", false) sets two fields. An odd count throws
            // IndexOutOfRangeException, and a name that is not a string fails the cast.
            var c = flowchart.gameObject.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                StandIn.SetField(c, (string)fields[i], fields[i + 1]);
            }
            return c;
        }

        Block MakeBlock(string name, params Command[] commands)
        {
            // The block goes on the flowchart's own object beside its commands, and the tests
            // start it through ExecuteBlock with the name set here.
            var block = flowchart.gameObject.AddComponent<Block>();
            StandIn.SetField(block, "blockName", name);
            StandIn.SetField(block, "commandList", commands.ToList());
            return block;
        }

        static Character Speaker(string name)
        {
            var c = new GameObject(name).AddComponent<Character>();
            // The name set here is what the dialog shows and what the log roll prints in bold
            // before the line, as in "<b>Guide</b>: Hello Ana.".
            StandIn.SetField(c, "nameText", name);
            return c;
        }

        string[] LogLines()
        {
            // Only active children are counted, so a line the log roll has deactivated drops out.
            // The order is sibling order, which the assertions expect oldest first.
            return logLines.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<Text>().text).ToArray();
        }

        static void ClickAndRun()
        {
            // The click lands at a fixed screen point, and the following 0.1 s gives the listener
            // and the commands frames to react to it.
            StandIn.Click(new Vector3(10, 10, 0));
            StandIn.RunFor(0.1f);
        }

        /// <summary>
        /// A character actor ("_Luci") whose child sprites are collected on Awake and start hidden.
        /// </summary>
        static CharacterActor MakeActor(params string[] sprites)
        {
            var actor = new GameObject("_Luci").AddComponent<CharacterActor>();
            StandIn.SetField(actor, "collectChildrenOnAwake", true);
            foreach (var name in sprites)
            {
                var child = new GameObject(name);
                child.transform.SetParent(actor.transform, false);
                // Sorting order 3 is the baseline: in the crossfade test the incoming sprite is at
                // 4 during the fade and back at 3 once it ends.
                child.AddComponent<SpriteRenderer>().sortingOrder = 3;
            }
            return actor;
        }

        static SpriteRenderer Sprite(CharacterActor actor, string name)
        {
            // Find only looks at direct children, so the name must be one passed to MakeActor.
            return actor.transform.Find(name).GetComponent<SpriteRenderer>();
        }

        [Fact]
        public void SayLineWritesWaitsForClickAndReachesLogRoll()
        {
            Block block = null;
            SayCommand hello = null;
            Load(() =>
            {
                // The variable Name is substituted into {$Name}, which makes the first line read
                // "Hello Ana.".
                var v = flowchart.gameObject.AddComponent<StringVariable>();
                v.Key = "Name";
                v.Value = "Ana";
                hello = Cmd<SayCommand>("storyText", "Hello {$Name}.", "character", Speaker("Guide"));
                // The second line has waitForClick and isSentinel off, so it finishes by itself
                // and ends the block without a third click.
                block = MakeBlock("Start", hello, Cmd<SayCommand>("storyText", "Bye.", "waitForClick", false, "isSentinel", false));
            });

            flowchart.ExecuteBlock("Start");
            Assert.True(StandIn.RunUntil(() => storyText.text == "Hello Ana.", 5f));
            // An extra second with no click shows that the line is held: the first say is still
            // active and nothing has been logged yet.
            StandIn.RunFor(1f);
            Assert.Equal("Guide", dialog.NameText);
            Assert.Same(hello, block.ActiveCommand);
            Assert.Empty(LogLines());

            // As in Fungus, the writer holds the line ({wi}) until a click; that ends the line,
            // which goes to the log roll. The command then waits for its own click (clicks before
            // it are dropped) and continues.
            ClickAndRun();
            Assert.Equal(new[] { "<b>Guide</b>: Hello Ana." }, LogLines());
            Assert.Same(hello, block.ActiveCommand);
            ClickAndRun();
            Assert.True(StandIn.RunUntil(() => !block.IsExecuting(), 3f));
            Assert.Equal("Bye.", storyText.text);
            // "Bye." has no character, so the name text is emptied and its log entry has no bold
            // name.
            Assert.Equal("", dialog.NameText);
            Assert.Equal(new[] { "<b>Guide</b>: Hello Ana.", "Bye." }, LogLines());
            // Once the block has ended, no command is left in the running-command tracking.
            Assert.Equal(0, CommandExtensions.RunningCommandCount);
        }

        [Fact]
        public void WaitCommandHoldsUntilClickWhichFinishesFadesAndClearSayEmptiesDialog()
        {
            Block block = null;
            CharacterActor actor = null;
            WaitCommand wait = null;
            Load(() =>
            {
                actor = MakeActor("LUCI-NEU");
                // With its fields left at their defaults, the wait needs a click to continue.
                wait = Cmd<WaitCommand>();
                block = MakeBlock("Start",
                    Cmd<SayCommand>("storyText", "Look.", "character", Speaker("Guide"), "waitForClick", false, "isSentinel", false),
                    Cmd<CharacterActorImage>("spriteRenderer", Sprite(actor, "LUCI-NEU"), "_crossfadeDuration", new FloatData(3f)),
                    wait,
                    Cmd<ClearSayDialogCommand>());
            });

            flowchart.ExecuteBlock("Start");
            // One second into the 3-second crossfade, the image command has gone on to the wait
            // while its fade is still running. The count of 2 is the fade plus the wait.
            StandIn.RunFor(1f);
            var neu = Sprite(actor, "LUCI-NEU");
            Assert.Same(wait, block.ActiveCommand);
            Assert.InRange(neu.color.a, 0.01f, 0.99f);
            Assert.Equal(2, CommandExtensions.RunningCommandCount);

            // One click finishes the fade at once; the wait drops that click and takes the next.
            ClickAndRun();
            // The click jumps the fade to full opacity and removes it from tracking, which leaves
            // only the wait at 1.
            Assert.Equal(1f, neu.color.a);
            Assert.Equal(1, CommandExtensions.RunningCommandCount);
            Assert.Same(wait, block.ActiveCommand);
            Assert.Equal("Look.", storyText.text);

            ClickAndRun();
            Assert.True(StandIn.RunUntil(() => !block.IsExecuting(), 2f));
            // The clear empties the text, the name and the static speaking character, but the line
            // already logged stays in the log roll.
            Assert.Equal("", storyText.text);
            Assert.Equal("", dialog.NameText);
            Assert.Null(SayDialog.speakingCharacter);
            Assert.Equal(new[] { "<b>Guide</b>: Look." }, LogLines());
            Assert.Equal(0, CommandExtensions.RunningCommandCount);
        }

        [Fact]
        public void CharacterActorCommandsCrossFadeAndHide()
        {
            Block block = null;
            CharacterActor actor = null;
            Load(() =>
            {
                actor = MakeActor("LUCI-NEU", "LUCI-HAPPY");
                block = MakeBlock("Start",
                    Cmd<CharacterActorImage>("spriteRenderer", Sprite(actor, "LUCI-NEU"), "waitUntilFinished", true),
                    Cmd<CharacterActorImage>("spriteRenderer", Sprite(actor, "LUCI-HAPPY"), "waitUntilFinished", true, "_crossfadeDuration", new FloatData(1f)),
                    Cmd<CharacterActorHide>("actor", actor, "waitUntilFinished", true, "_duration", new FloatData(1f)));
            });
            var neu = Sprite(actor, "LUCI-NEU");
            var happy = Sprite(actor, "LUCI-HAPPY");
            // collectChildrenOnAwake has already hidden the actor's sprites, before any command
            // runs.
            Assert.False(neu.gameObject.activeSelf);

            flowchart.ExecuteBlock("Start");
            // Halfway through the 1-second crossfade, both sprites are active with partial alpha,
            // and the incoming one is drawn one order above the baseline of 3.
            StandIn.RunFor(0.5f);
            Assert.Same(block.CommandList[1], block.ActiveCommand);
            Assert.True(neu.gameObject.activeSelf && happy.gameObject.activeSelf);
            Assert.InRange(happy.color.a, 0.01f, 0.99f);
            Assert.InRange(neu.color.a, 0.01f, 0.99f);
            Assert.Equal(4, happy.sortingOrder);

            // When the crossfade ends, the outgoing sprite is deactivated at alpha 0 and the
            // incoming one returns to order 3.
            Assert.True(StandIn.RunUntil(() => block.ActiveCommand == block.CommandList[2], 1f));
            Assert.False(neu.gameObject.activeSelf);
            Assert.Equal(0f, neu.color.a);
            Assert.InRange(happy.color.a, 0.99f, 1f);
            Assert.Equal(3, happy.sortingOrder);

            // The 1-second hide fades the visible sprite to 0, deactivates it, and leaves the
            // actor with no live component.
            Assert.True(StandIn.RunUntil(() => !block.IsExecuting(), 2f));
            Assert.False(happy.gameObject.activeSelf);
            Assert.Equal(0f, happy.color.a);
            Assert.Null(actor.LiveComponent);
        }

        [Fact]
        public void SayRulesExtendReplacesLoggedLineShowCountSkipsAndLogRecycles()
        {
            Block block = null;
            Load(() =>
            {
                // A buffer of three lines makes the second run recycle entries. After run one the
                // log holds Hi. And more., Once. and Again. In run two, Hi. reuses the oldest slot
                // and is then replaced by its extension, Once. is skipped, and Again. reuses the
                // slot that held Once.
                StandIn.SetField(logRoll, "maxLineBuffer", 3);
                var guide = Speaker("Guide");
                block = MakeBlock("Start",
                    Cmd<SayCommand>("storyText", "Hi.", "character", guide, "waitForClick", false, "isSentinel", false),
                    Cmd<SayCommand>("storyText", " And more.", "character", guide, "extendPrevious", true, "waitForClick", false, "isSentinel", false),
                    Cmd<ClearSayDialogCommand>(),
                    Cmd<SayCommand>("storyText", "(Psst.)", "addToLogRoll", new BooleanData(false), "waitForClick", false, "isSentinel", false),
                    Cmd<SayCommand>("storyText", "Once.", "showAlways", false, "waitForClick", false, "isSentinel", false),
                    Cmd<SayCommand>("storyText", "Again.", "waitForClick", false, "isSentinel", false));
            });

            // The extending line replaces the line it extends in the log roll; a clear and a line
            // kept out of the log add nothing and replace nothing.
            flowchart.ExecuteBlock("Start");
            Assert.True(StandIn.RunUntil(() => !block.IsExecuting(), 5f));
            Assert.Equal(new[] { "<b>Guide</b>: Hi. And more.", "Once.", "Again." }, LogLines());

            // A second run skips the line shown once; the full log recycles its oldest lines.
            flowchart.ExecuteBlock("Start");
            Assert.True(StandIn.RunUntil(() => !block.IsExecuting(), 5f));
            Assert.Equal(new[] { "Again.", "<b>Guide</b>: Hi. And more.", "Again." }, LogLines());
        }

        [Fact]
        public void ActorRulesBackgroundsStayOpaqueUnderIncomingAndLooseSpritesAreSkipped()
        {
            Block block = null;
            CharacterActor actor = null;
            Load(() =>
            {
                actor = MakeActor("BG-Park", "BG-Night");
                // This sprite sits under a plain Props object, not under an actor, so its image
                // command is skipped.
                var loose = new GameObject("LUCI-LOOSE").AddComponent<SpriteRenderer>();
                loose.transform.SetParent(new GameObject("Props").transform, false);
                block = MakeBlock("Start",
                    Cmd<CharacterActorImage>("spriteRenderer", loose, "waitUntilFinished", true),
                    Cmd<CharacterActorImage>("spriteRenderer", Sprite(actor, "BG-Park"), "waitUntilFinished", true),
                    Cmd<CharacterActorImage>("spriteRenderer", Sprite(actor, "BG-Night"), "waitUntilFinished", true, "_crossfadeDuration", new FloatData(1f)));
            });
            var park = Sprite(actor, "BG-Park");
            var night = Sprite(actor, "BG-Night");

            flowchart.ExecuteBlock("Start");
            StandIn.RunFor(0.5f);
            Assert.Same(block.CommandList[2], block.ActiveCommand);
            // The incoming night sprite fades in over the park sprite, and the park sprite stays
            // at full alpha until the fade is done.
            Assert.Equal(1f, park.color.a);
            Assert.InRange(night.color.a, 0.01f, 0.99f);
            Assert.True(StandIn.RunUntil(() => !block.IsExecuting(), 1f));
            // Only after the fade is the outgoing background deactivated.
            Assert.False(park.gameObject.activeSelf);
            Assert.Equal(1f, night.color.a);
            Assert.Equal(0, CommandExtensions.RunningCommandCount);
        }

        [Fact]
        public void TrackingRulesWaitForRunningFadesCurtainsIgnoreClicksSceneChangeClears()
        {
            Block block = null, hold = null;
            CharacterActor actor = null, curtain = null;
            Load(() =>
            {
                actor = MakeActor("LUCI-NEU");
                curtain = MakeActor("FULLSCREENCURTAIN_BLACK");
                block = MakeBlock("Start",
                    Cmd<SayCommand>("storyText", "Dark soon.", "character", Speaker("Guide"), "waitForClick", false, "isSentinel", false),
                    Cmd<CharacterActorImage>("spriteRenderer", Sprite(actor, "LUCI-NEU"), "_crossfadeDuration", new FloatData(1f)),
                    Cmd<WaitCommand>("waitForClick", false),
                    Cmd<CharacterActorImage>("spriteRenderer", Sprite(curtain, "FULLSCREENCURTAIN_BLACK"), "_crossfadeDuration", new FloatData(1f)));
                // A second block whose wait needs a click; it is never clicked, so the wait stays
                // tracked until the scene changes.
                hold = MakeBlock("Hold", Cmd<WaitCommand>());
            });
            var black = Sprite(curtain, "FULLSCREENCURTAIN_BLACK");

            // A wait without click holds while a fade runs, and goes on by itself when it ends.
            flowchart.ExecuteBlock("Start");
            // At 0.6 s the 1-second actor fade is still running, so the wait without click is
            // still the active command.
            StandIn.RunFor(0.6f);
            Assert.Same(block.CommandList[2], block.ActiveCommand);
            Assert.True(StandIn.RunUntil(() => block.ActiveCommand == block.CommandList[3], 1f));
            Assert.Equal(1f, Sprite(actor, "LUCI-NEU").color.a);

            // A curtain fade holds the block and a click does not cut it short; when the black
            // curtain is up, the say dialog is emptied.
            StandIn.RunFor(0.2f);
            ClickAndRun();
            Assert.InRange(black.color.a, 0.01f, 0.99f);
            Assert.Same(block.CommandList[3], block.ActiveCommand);
            Assert.Equal("Dark soon.", storyText.text);
            Assert.True(StandIn.RunUntil(() => !block.IsExecuting(), 2f));
            Assert.Equal(1f, black.color.a);
            Assert.Equal("", storyText.text);
            Assert.Equal("", dialog.NameText);

            // Commands still tracked are dropped when the scene changes.
            flowchart.ExecuteBlock(hold);
            // The held wait is the only tracked command at this point.
            StandIn.RunFor(0.1f);
            Assert.Equal(1, CommandExtensions.RunningCommandCount);
            // Loading another scene clears the tracking, as Load relies on at the start of each
            // test.
            StandIn.LoadSceneNow("DlgBefore");
            Assert.Equal(0, CommandExtensions.RunningCommandCount);
        }

        /// <summary>
        /// The scene's menu dialog under an overlay canvas: two option buttons (image, button, label)
        /// left and right of the screen centre.
        /// </summary>
        static ZalnoFenMenuDialog MakeMenu()
        {
            // The EventSystem plus the GraphicRaycaster on the overlay canvas let a screen-space
            // click reach the option buttons.
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var canvas = UI("Canvas", null);
            canvas.gameObject.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.gameObject.AddComponent<GraphicRaycaster>();
            var menuRoot = UI("MenuDialog", canvas);
            menuRoot.gameObject.AddComponent<CanvasGroup>();
            var menu = menuRoot.gameObject.AddComponent<ZalnoFenMenuDialog>();
            for (int i = 0; i < 2; i++)
            {
                var b = (RectTransform)UI("Option" + i, menuRoot);
                b.sizeDelta = new Vector2(100, 50);
                // With the default centre anchors, the two options sit 200 units left and right of
                // the screen centre, the points ClickOption aims at.
                b.anchoredPosition = new Vector2(i == 0 ? -200 : 200, 0);
                b.gameObject.AddComponent<Image>();
                b.gameObject.AddComponent<Button>();
                // The label does not take raycasts, so the click hits the button's Image beneath
                // it.
                UI<Text>("Label", b).raycastTarget = false;
            }
            return menu;
        }

        static void ClickOption(int i)
        {
            // Option 1, for example, is clicked at Screen.width / 2 + 200, halfway up the screen.
            StandIn.Click(new Vector3(Screen.width / 2f + (i == 0 ? -200 : 200), Screen.height / 2f, 0));
            StandIn.RunFor(0.1f);
        }

        [Fact]
        public void MenuOffersOptionsAndClickRunsChosenBlock()
        {
            ZalnoFenMenuDialog menu = null;
            Block left = null, right = null;
            Load(() =>
            {
                menu = MakeMenu();
                left = MakeBlock("GoLeft", Cmd<SayCommand>("storyText", "Left it is.", "waitForClick", false, "isSentinel", false));
                right = MakeBlock("GoRight", Cmd<SayCommand>("storyText", "Right it is.", "waitForClick", false, "isSentinel", false));
            });

            // What the flowchart's Menu commands do: make this the active menu and add an option each.
            MenuDialog.ActiveMenuDialog = menu;
            Assert.True(menu.AddOption("Go left", true, false, left));
            Assert.True(menu.AddOption("Go right", true, false, right));
            Assert.Equal(new[] { "Go left", "Go right" }, menu.GetComponentsInChildren<Button>().Select(b => b.GetComponentInChildren<Text>().text));
            Assert.Equal(new[] { "GoLeft", "GoRight" }, menu.LivePayloads.Select(p => p.targetBlockName));

            // The payloads are copied into a list before the click, and this copy is what
            // RestoreFromPayloads is given later.
            var saved = menu.LivePayloads.ToList();

            // Input opens a few frames after the last option; the click runs the chosen block.
            StandIn.RunFor(0.1f);
            ClickOption(1);
            Assert.True(StandIn.RunUntil(() => right.ExecutionCount == 1 && !right.IsExecuting(), 3f));
            Assert.False(menu.gameObject.activeSelf);
            Assert.Equal(0, left.ExecutionCount);
            Assert.Equal("Right it is.", storyText.text);

            // The recorded options come back from their payloads, and take a click again.
            menu.gameObject.SetActive(true);
            menu.RestoreFromPayloads(saved);
            StandIn.RunFor(0.1f);
            Assert.Equal(new[] { "Go left", "Go right" }, menu.GetComponentsInChildren<Button>().Select(b => b.GetComponentInChildren<Text>().text));
            ClickOption(0);
            Assert.True(StandIn.RunUntil(() => left.ExecutionCount == 1 && !left.IsExecuting(), 3f));
            // Neither block's line has a character, so both are logged as plain text in the order
            // they ran.
            Assert.Equal(new[] { "Right it is.", "Left it is." }, LogLines());

            // An option may have no target block.
            menu.gameObject.SetActive(true);
            // Clear removes the restored options first, so the single Stay option is the only live
            // payload.
            menu.Clear();
            Assert.True(menu.AddOption("Stay", true, false, null));
            Assert.Null(menu.LivePayloads.Single().targetBlockName);
        }

        [Fact]
        public void NextAtIndentLevelStopsAtAShallowerCommand()
        {
            // An if's two commands, its else, and the else's command: the block's list as a scene holds it.
            var go = new GameObject("Branches");
            // The object is inactive while the commands and the block are added, so their Awake
            // does not run until indentLevel and commandList have been set.
            go.SetActive(false);
            Command C(int indent)
            {
                var c = go.AddComponent<ClearSayDialogCommand>();
                StandIn.SetField(c, "indentLevel", indent);
                return c;
            }
            var list = new System.Collections.Generic.List<Command> { C(1), C(1), C(0), C(1) };
            StandIn.SetField(go.AddComponent<Block>(), "commandList", list);
            go.SetActive(true);
            // The first command's next at indent 1 is the second. The second is followed by the
            // else at indent 0, which is shallower, so its lookup returns null without reaching
            // the else's own command.
            Assert.Same(list[1], list[0].GetNextAtIndentLevel());
            Assert.Null(list[1].GetNextAtIndentLevel());
        }
    }
}
