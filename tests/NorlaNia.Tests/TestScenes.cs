using System;
using System.Collections.Generic;
using Fungus;
using NorlaNiaStart;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityStandardAssets.ImageEffects;

namespace NorlaNia.Tests
{
    /// <summary>
    /// Builds what the scene assets would hold: the booted GlobalUI, game scenes with their
    /// NorlaNiaGameScene, and flowchart blocks.
    /// </summary>
    public static class TestScenes
    {
        /// <summary>
        /// Loads GlobalUI through the start's builder and runs until the main menu is settled.
        /// </summary>
        public static NorlaNiaStateMachine BootToMenu()
        {
            GlobalUIScene.Register();
            StandIn.LoadSceneNow(GlobalUIScene.Name);
            var machine = NorlaNiaStateMachine.Instance;
            // The run stops once three things hold: the state is NorlaNiaMainMenu, no transition
            // is under way, and the menu is shown. RunUntil returning false means the 60-second
            // limit passed first.
            if (!StandIn.RunUntil(() => machine.State is NorlaNiaMainMenu && !machine.IsTransitioning && Program.IsMenuShown(machine.MainMenuState), 60f))
            {
                throw new InvalidOperationException("The main menu was not reached.");
            }
            return machine;
        }

        /// <summary>
        /// Registers a game scene holding its game camera, a NorlaNiaGameScene with its button
        /// roots and a flowchart whose "Start" block runs on the scene's start message, and gives
        /// the state machine its SceneData.
        /// </summary>
        public static SceneData RegisterGameScene(string name, SceneType type = SceneType.Environment, Action<NorlaNiaGameScene, Flowchart> wire = null)
        {
            var data = ScriptableObject.CreateInstance<SceneData>();
            data.name = name;
            data.sceneType = type;
            GlobalUIScene.AllScenes.Add(data);
            // The state machine holds an array, and ToArray makes a new copy of the list. A scene
            // registered after boot is therefore only seen if the field is replaced again here.
            if (NorlaNiaStateMachine.Instance)
            {
                StandIn.SetField(NorlaNiaStateMachine.Instance, "allScenes", GlobalUIScene.AllScenes.ToArray());
            }
            // The lambda is stored for StandIn.RegisterScene to build the scene's objects. The
            // wire callback runs last, so it sees every field already set.
            StandIn.RegisterScene(name, scene =>
            {
                var root = new GameObject(name + "Root");
                var cameraObject = new GameObject("Main Camera");
                // The camera gets the tag that Unity's Camera.main looks up, which is how
                // StandIn.MouseWorld finds it.
                cameraObject.tag = "MainCamera";
                cameraObject.AddComponent<Camera>().orthographic = true;
                cameraObject.AddComponent<PostEffectsBase>();
                cameraObject.AddComponent<ZalnoFen.CameraAspectForcer>();
                cameraObject.AddComponent<NorlaNiaGameCamera>();
                var flowchart = new GameObject("Flowchart").AddComponent<Flowchart>();
                var start = AddBlock(flowchart, "Start");
                // The Start block fires when the scene sends
                // NorlaNiaGameScene.DefaultStartEventName.
                OnMessage(start, NorlaNiaGameScene.DefaultStartEventName);
                var gameScene = root.AddComponent<NorlaNiaGameScene>();
                // Each name serves as both the child's GameObject name and the serialized field it
                // fills. Passing false to SetParent keeps each child's local transform unchanged.
                foreach (var field in new[] { "allButtonsRoot", "backButtonRoot", "suitcaseButtonRoot", "watchButtonRoot", "mapButtonRoot", "winGameButtonRoot", "loseGameButtonRoot" })
                {
                    var button = new GameObject(field);
                    button.transform.SetParent(root.transform, false);
                    StandIn.SetField(gameScene, field, button);
                }
                StandIn.SetField(gameScene, "flowchart", flowchart);
                StandIn.SetField(gameScene, "dataStore", root.AddComponent<NorlaNiaDataStore>());
                wire?.Invoke(gameScene, flowchart);
            });
            return data;
        }

        /// <summary>
        /// Sets serialized fields by name, given as name, value pairs.
        /// </summary>
        public static void Set(object target, params object[] fieldsAndValues)
        {
            // The array is read as pairs: Set(x, "a", 1, "b", 2) sets a to 1 and b to 2. With an
            // odd count, reading i + 1 for the last name throws IndexOutOfRangeException.
            for (int i = 0; i < fieldsAndValues.Length; i += 2)
            {
                StandIn.SetField(target, (string)fieldsAndValues[i], fieldsAndValues[i + 1]);
            }
        }

        /// <summary>
        /// Gives the object an Animator driven by a controller that the caller builds.
        /// </summary>
        public static Animator Anim(GameObject go, Action<AnimatorController> build)
        {
            // An Animator already on the object is reused rather than doubled. The controller is
            // filled by the caller before it is assigned.
            var animator = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
            var controller = new AnimatorController();
            build(controller);
            animator.runtimeAnimatorController = controller;
            return animator;
        }

        public static Block AddBlock(Flowchart flowchart, string name, params Command[] commands)
        {
            // Every block is added as a component on the flowchart's own GameObject, so all blocks
            // of one flowchart share it.
            var block = flowchart.gameObject.AddComponent<Block>();
            block.BlockName = name;
            block.CommandList.AddRange(commands);
            return block;
        }

        public static T AddCommand<T>(Flowchart flowchart) where T : Command
        {
            // The command is only added as a component, not placed in any block. Pass it to
            // AddBlock to make it run.
            return flowchart.gameObject.AddComponent<T>();
        }

        public static void OnMessage(Block block, string message)
        {
            // The handler and the block reference each other, and both links are set here.
            var handler = block.gameObject.AddComponent<MessageReceived>();
            StandIn.SetField(handler, "message", message);
            handler.ParentBlock = block;
            block._EventHandler = handler;
        }
    }

    /// <summary>
    /// A platform standing where Steam's would be once one is active: records what is reported.
    /// </summary>
    public class RecordingPlatform : ISocialPlatform
    {
        public readonly List<string> Reported = new List<string>();
        /// <summary>
        /// For example, ReportProgress("ACH", 100, cb) records "ACH:100". The callback is always
        /// told the report succeeded.
        /// </summary>
        public void ReportProgress(string id, double progress, Action<bool> callback) { Reported.Add(id + ":" + progress); callback(true); }
        public ILocalUser localUser => null;
        public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) { }
        public void LoadAchievements(Action<IAchievement[]> callback) { }
        public IAchievement CreateAchievement() => null;
        public void ReportScore(long score, string board, Action<bool> callback) { }
        public void LoadScores(string leaderboardID, Action<IScore[]> callback) { }
        public ILeaderboard CreateLeaderboard() => null;
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { }
        public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) { }
        public void Authenticate(ILocalUser user, Action<bool> callback) { }
        public void Authenticate(ILocalUser user, Action<bool, string> callback) { }
        public void LoadFriends(ILocalUser user, Action<bool> callback) { }
        public void LoadScores(ILeaderboard board, Action<bool> callback) { }
        public bool GetLoading(ILeaderboard board) => false;
    }
}
