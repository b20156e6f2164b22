/*
 * Assembles the GlobalUI scene's objects in code and registers the builder with StandIn under the
 * scene path read from NorlaNiaEnsureUIBehaviour. Build makes the objects first, then hands the
 * shared pieces to the screens and the state machine: one SaveDepot, one AudioMixer, the BGM
 * conductor, the cursor manager and the canvas raycaster. Each screen builder returns its state
 * component, which Build writes into the machine's fields by name through StandIn.SetField.
 * Animator controllers are made here with just the parameters, states and transitions the screens
 * drive.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using NorlaNia;
using ZalnoFen;
using ZalnoFen.Audio;
using ZalnoFen.Platform;
using ZalnoFen.Serialization;
using ZalnoFen.StateMachine;
using ZalnoFen.StateMachine.VN;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityStandardAssets.ImageEffects;

namespace NorlaNiaStart
{
    /// <summary>
    /// Builds the GlobalUI scene in code, as the scene asset would hold it: the state machine and
    /// its screens, the save depot and data store, the cursor, the UI camera, the event system and
    /// the conductors, with placeholder clips and textures and the animator controllers the
    /// screens wait on. Serialized fields are set before Awake, as scene loading does.
    /// </summary>
    public static class GlobalUIScene
    {
        /// <summary>
        /// Name under which Register hands Build to StandIn.RegisterScene.
        /// </summary>
        public const string Name = "GlobalUI";

        /// <summary>
        /// The SceneData assets the state machine knows (its allScenes field).
        /// </summary>
        public static readonly List<SceneData> AllScenes = new List<SceneData>();

        public static void Register()
        {
            // At the asset path that NorlaNiaEnsureUIBehaviour looks for among the loaded scenes.
            var ensureUI = (NorlaNiaEnsureUIBehaviour)RuntimeHelpers.GetUninitializedObject(typeof(NorlaNiaEnsureUIBehaviour));
            // The instance came from GetUninitializedObject, so no constructor or field
            // initializer ran; the non-public UIScenePath getter must give its value without them.
            // If no such property exists, GetProperty returns null and this call throws.
            var path = typeof(NorlaNiaEnsureUIBehaviour).GetProperty("UIScenePath", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ensureUI);
            // A UIScenePath value P registers as Assets/P.unity, built by Build.
            StandIn.RegisterScene(Name, Build, "Assets/" + path + ".unity");
        }

        public static void Build(Scene scene)
        {
            // Objects are made before any fields are set, and the machine gets its screens last,
            // once each exists.
            var platform = new GameObject("Platform");
            // This one SaveDepot goes to SteamManager, StandaloneManager, the main menu and the
            // state machine, so all four hold the same instance.
            var saveDepot = platform.AddComponent<SaveDepot>();
            var dataStore = new GameObject("DataStore").AddComponent<NorlaNiaDataStore>();
            StandIn.SetField(new GameObject("SteamManager").AddComponent<SteamManager>(), "saveDepot", saveDepot);
            // StandaloneManager sits on the Platform object beside the SaveDepot; SteamManager
            // gets an object of its own.
            StandIn.SetField(platform.AddComponent<StandaloneManager>(), "saveDepot", saveDepot);

            var cameraObject = new GameObject("UICamera");
            var camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            cameraObject.AddComponent<UICameraBehaviour>();
            cameraObject.AddComponent<PostEffectsBase>();
            cameraObject.AddComponent<CameraAspectForcer>();

            // One EventSystem for the scene; without it, clicks on the canvas are not dispatched
            // to its buttons.
            new GameObject("EventSystem").AddComponent<EventSystem>();

            // Root canvas with no parent; every screen is built under its transform.
            var canvas = UI("GlobalUICanvas", null).gameObject;
            canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.AddComponent<CanvasScaler>();
            // Kept so the cursor manager gets this canvas's raycaster; the cursor's own canvas has
            // none.
            var raycaster = canvas.AddComponent<GraphicRaycaster>();

            // BGM gets three looping tracks and Drone one; each track name becomes a child
            // object's name.
            var bgm = MakeConductor("BGM", "MainThemeInitial", "MainThemeLoop", "BirthdaySongAndMazeEnd");
            var drone = MakeConductor("Drone", "DroneLoop");
            // One mixer, shared by the state machine and the options screen.
            var mixer = new AudioMixer();

            // Built before the screens, since the ident and the main menu both take the cursor
            // manager.
            var cursor = MakeCursorManager(canvas.GetComponent<Canvas>(), raycaster);

            var machineObject = new GameObject("StateMachine");
            // Added before its screens exist; its fields are filled at the end of Build.
            var machine = machineObject.AddComponent<NorlaNiaStateMachine>();

            var ident = MakeIdent(canvas.transform, cursor, bgm);
            var mainMenu = MakeMainMenu(canvas.transform, cursor, saveDepot, dataStore, bgm);
            var loading = MakeLoading(canvas.transform, drone);
            // The game state needs no extra components, only a DebugMenu child written into its
            // debugMenuRoot field.
            var game = State<NorlaNiaGameState>("GameState", canvas.transform);
            StandIn.SetField(game, "debugMenuRoot", UI("DebugMenu", game.transform));
            var options = MakeOptions(canvas.transform, dataStore, bgm, mixer);
            var logRoll = MakeLogRoll(canvas.transform);

            // Every screen built above is handed to the machine here, along with the shared depot
            // and mixer.
            StandIn.SetField(machine, "saveDepot", saveDepot);
            StandIn.SetField(machine, "mixer", mixer);
            StandIn.SetField(machine, "identState", ident);
            // Copied to an array when Build runs, so SceneData added to AllScenes afterwards is
            // not seen by this machine.
            StandIn.SetField(machine, "allScenes", AllScenes.ToArray());
            StandIn.SetField(machine, "mainMenuState", mainMenu);
            StandIn.SetField(machine, "loadingState", loading);
            StandIn.SetField(machine, "gameState", game);
            StandIn.SetField(machine, "optionsState", options);
            StandIn.SetField(machine, "logRollState", logRoll);
        }

        /// <summary>
        /// Every UI object starts with a RectTransform, so the cast of go.transform to
        /// RectTransform holds.
        /// </summary>
        static RectTransform UI(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // False keeps the local position, rotation and scale as made rather than preserving
            // world values; a null parent leaves the object at the scene root.
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        /// <summary>
        /// A new UI child carrying one component T, which is returned.
        /// </summary>
        static T UI<T>(string name, Transform parent) where T : Component
        {
            return UI(name, parent).gameObject.AddComponent<T>();
        }

        static T State<T>(string name, Transform parent) where T : Component
        {
            var rect = UI(name, parent);
            // Added before T, so an Awake that looks the CanvasGroup up, as AsyncStateBehaviour's
            // RootCanvasGroup does, already finds it.
            rect.gameObject.AddComponent<CanvasGroup>();
            return rect.gameObject.AddComponent<T>();
        }

        /// <summary>
        /// For tracks "DroneLoop", the Drone object gets one child DroneLoop holding a looping
        /// AudioSource and an AudioSourceProxyPort.
        /// </summary>
        static Conductor MakeConductor(string name, params string[] tracks)
        {
            var go = new GameObject(name);
            foreach (var track in tracks)
            {
                var child = new GameObject(track);
                child.transform.SetParent(go.transform, false);
                var source = child.AddComponent<AudioSource>();
                source.playOnAwake = false;
                source.loop = true;
                // AudioClip.Create takes samples, channels and rate: 44100 * 30 samples at 44100
                // Hz make a 30-second stereo clip.
                source.clip = AudioClip.Create(track, 44100 * 30, 2, 44100, false);
                child.AddComponent<AudioSourceProxyPort>();
            }
            // Added only after every track child exists; collectChildrenOnAwake and
            // deactivateChildrenOnAwake are then written by name.
            var conductor = go.AddComponent<Conductor>();
            StandIn.SetField(conductor, "collectChildrenOnAwake", true);
            StandIn.SetField(conductor, "deactivateChildrenOnAwake", false);
            go.AddComponent<ConductorProxyPort>();
            return conductor;
        }

        static CursorManager MakeCursorManager(Canvas globalCanvas, GraphicRaycaster raycaster)
        {
            var root = UI("Cursor", null);
            // Its own root Canvas, with sortingOrder 1000, draws after canvases of lower order,
            // such as the global canvas at the default 0.
            root.gameObject.AddComponent<Canvas>().sortingOrder = 1000;
            root.gameObject.AddComponent<CanvasScaler>();
            var cursorImage = UI<Image>("CursorImage", root);
            // raycastTarget false keeps the cursor and click images out of UI raycasts, so they
            // never catch clicks meant for what lies under them.
            cursorImage.raycastTarget = false;
            var animator = cursorImage.gameObject.AddComponent<Animator>();
            var controller = new AnimatorController();
            // One bool parameter for each of the eleven cursor flags; the controller has a single
            // Default state.
            foreach (var flag in new[] { "MAGNIFIER", "PEN", "POINT", "TALK", "WALKING", "KNIFE", "KNIFEVALID", "KNIFEBANDAID", "DATINGSIMPOINT", "DATINGSIMDEFAULT", "FLASHLIGHT" })
            {
                controller.AddParameter(flag, AnimatorControllerParameterType.Bool);
            }
            controller.AddState("Default", 1f, true);
            animator.runtimeAnimatorController = controller;
            var clickImage = UI<Image>("ClickImage", root);
            clickImage.raycastTarget = false;

            // Sits on the cursor root; the raycaster written into it belongs to the global canvas,
            // since the cursor canvas has no GraphicRaycaster.
            var cursor = root.gameObject.AddComponent<CursorManager>();
            StandIn.SetField(cursor, "raycaster", raycaster);
            // A blank 32 by 32 sprite covering the whole texture, with its pivot at the centre.
            StandIn.SetField(cursor, "clearSprite", Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f)));
            StandIn.SetField(cursor, "cursorAnimator", animator);
            StandIn.SetField(cursor, "cursorImage", cursorImage);
            StandIn.SetField(cursor, "clickImage", clickImage);
            StandIn.SetField(cursor, "globalUICanvas", globalCanvas);
            return cursor;
        }

        static RalleRenIdentState MakeIdent(Transform canvas, CursorManager cursor, Conductor bgm)
        {
            // Same layout as State<T> gives, with an AudioSource and a VideoPlayer also added
            // before the ident component.
            var rect = UI("IdentState", canvas);
            rect.gameObject.AddComponent<CanvasGroup>();
            rect.gameObject.AddComponent<AudioSource>().playOnAwake = false;
            var video = rect.gameObject.AddComponent<VideoPlayer>();
            // playOnAwake is false on the AudioSource and the player, so neither starts when the
            // object wakes.
            video.playOnAwake = false;
            var ident = rect.gameObject.AddComponent<RalleRenIdentState>();
            StandIn.SetField(ident, "cursorManager", cursor);
            // RenderTexture(1920, 1080, 0): a 1920 by 1080 target with no depth buffer.
            StandIn.SetField(ident, "renderTexture", new RenderTexture(1920, 1080, 0));
            StandIn.SetField(ident, "videoImage", UI<RawImage>("VideoImage", rect));
            StandIn.SetField(ident, "ralleRenClip", new VideoClip("RalleRen", 3f));
            StandIn.SetField(ident, "calnozoClip", new VideoClip("Calnozo", 4f));
            StandIn.SetField(ident, "attractModeClip", new VideoClip("AttractMode", 10f));
            StandIn.SetField(ident, "bgmConductor", bgm);
            return ident;
        }

        static NorlaNiaMainMenu MakeMainMenu(Transform canvas, CursorManager cursor, SaveDepot saveDepot, NorlaNiaDataStore dataStore, Conductor bgm)
        {
            var menu = State<NorlaNiaMainMenu>("MainMenu", canvas);
            // Content is a CanvasGroup child that holds the menu buttons.
            var content = UI<CanvasGroup>("Content", menu.transform);
            var videoImage = UI<RawImage>("IntroVideo", menu.transform);
            var video = videoImage.gameObject.AddComponent<VideoPlayer>();
            video.playOnAwake = false;
            // The clip is set on the player directly, not through a menu field; the player itself
            // is written to openingVideoPlayer below.
            video.clip = new VideoClip("OpeningVideo", 5f);
            StandIn.SetField(menu, "cursorManager", cursor);
            StandIn.SetField(menu, "renderTexture", new RenderTexture(1920, 1080, 0));
            StandIn.SetField(menu, "contentRoot", content);
            StandIn.SetField(menu, "saveDepot", saveDepot);
            StandIn.SetField(menu, "dataStore", dataStore);
            StandIn.SetField(menu, "bgmConductor", bgm);
            // Each MenuButton wires its handler and returns its object; four are stored as button
            // roots, while Options and Reset are only wired.
            StandIn.SetField(menu, "charCreatorButtonRoot", MenuButton("CharCreatorButton", content.transform, menu.OnCharCreatorClicked));
            StandIn.SetField(menu, "continueButtonRoot", MenuButton("ContinueButton", content.transform, menu.OnContinueClicked));
            StandIn.SetField(menu, "newGameButtonRoot", MenuButton("NewGameButton", content.transform, menu.OnStartClicked));
            StandIn.SetField(menu, "quitButtonRoot", MenuButton("QuitButton", content.transform, menu.OnExitClicked));
            MenuButton("OptionsButton", content.transform, menu.OnOptionsClicked);
            MenuButton("ResetButton", content.transform, menu.OnResetClicked);
            StandIn.SetField(menu, "openingVideoPlayer", video);
            StandIn.SetField(menu, "videoRawImage", videoImage);
            return menu;
        }

        /// <summary>
        /// Makes a Button with an Image on the same object, adds onClick as a listener, and returns
        /// the GameObject, not the Button.
        /// </summary>
        static GameObject MenuButton(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
        {
            var button = UI<Button>(name, parent);
            button.gameObject.AddComponent<Image>();
            button.onClick.AddListener(onClick);
            return button.gameObject;
        }

        static NorlaNiaLoadingState MakeLoading(Transform canvas, Conductor drone)
        {
            var loading = State<NorlaNiaLoadingState>("LoadingState", canvas);
            var curtainImage = UI<Image>("Curtain", loading.transform);
            // The curtain Image's object also gets the Animator; animation events are sent to
            // components on that object.
            var curtainAnimator = curtainImage.gameObject.AddComponent<Animator>();
            var controller = new AnimatorController();
            controller.AddParameter("Visible", AnimatorControllerParameterType.Bool);
            controller.AddParameter("Immediate", AnimatorControllerParameterType.Trigger);
            // Trace: Visible set true moves CURTAIN-IMAGE-WAIT to CURTAIN-CLOSED, whose event cues
            // the close sound; Visible set false moves on to CURTAIN-OPEN, which cues the open
            // sound and then returns to the wait state.
            var wait = controller.AddState("CURTAIN-IMAGE-WAIT", 1f, true);
            var closed = controller.AddState("CURTAIN-CLOSED", 1f, true);
            var opening = controller.AddState("CURTAIN-OPEN", 0.5f);
            wait.AddTransition(closed).AddCondition(AnimatorConditionMode.If, 0, "Visible");
            closed.AddTransition(opening).AddCondition(AnimatorConditionMode.IfNot, 0, "Visible");
            opening.AddTransition(wait, true);
            // The curtain's animation events cue the loading state's sounds through LoadScreenCurtains.
            closed.AddEvent(0f, "CueCurtainCloseSFX");
            opening.AddEvent(0f, "CueCurtainOpenSFX");
            curtainAnimator.runtimeAnimatorController = controller;
            var audio = loading.gameObject.AddComponent<AudioSource>();
            audio.playOnAwake = false;
            StandIn.SetField(loading, "droneConductor", drone);
            StandIn.SetField(loading, "backingImg", UI<Image>("Backing", loading.transform));
            StandIn.SetField(loading, "curtainAnimator", curtainAnimator);
            StandIn.SetField(loading, "curtainImage", curtainImage);
            StandIn.SetField(loading, "screenShotRaw", UI<RawImage>("ScreenShot", loading.transform));
            StandIn.SetField(loading, "trollyVideoRoot", UI<RawImage>("TrollyVideos", loading.transform));
            StandIn.SetField(loading, "loadingIconRoot", UI("LoadingIcon", loading.transform).gameObject);
            StandIn.SetField(loading, "videoRenderTex", new RenderTexture(1920, 1080, 0));
            StandIn.SetField(loading, "audioSource", audio);
            // One-second mono clips: 44100 samples at 44100 Hz, one channel.
            StandIn.SetField(loading, "curtainCloseSFX", AudioClip.Create("CurtainClose", 44100, 1, 44100, false));
            StandIn.SetField(loading, "curtainOpenFX", AudioClip.Create("CurtainOpen", 44100, 1, 44100, false));
            // LoadScreenCurtains goes on the curtain object, where the CueCurtain events land, and
            // is told which loading state to cue.
            StandIn.SetField(curtainImage.gameObject.AddComponent<LoadScreenCurtains>(), "loadingState", loading);
            return loading;
        }

        static NorlaNiaOptionsState MakeOptions(Transform canvas, NorlaNiaDataStore dataStore, Conductor bgm, AudioMixer mixer)
        {
            var options = State<NorlaNiaOptionsState>("OptionsState", canvas);
            // Suitcase holds the options panel's sliders, texts and buttons; Confirmation holds
            // the dialog's text and buttons.
            var suitcase = UI<CanvasGroup>("Suitcase", options.transform);
            var confirmation = UI<CanvasGroup>("Confirmation", options.transform);
            var audio = options.gameObject.AddComponent<AudioSource>();
            audio.playOnAwake = false;
            StandIn.SetField(options, "mixer", mixer);
            StandIn.SetField(options, "dataStore", dataStore);
            StandIn.SetField(options, "bgmConductor", bgm);
            StandIn.SetField(options, "backingImage", UI<RawImage>("Backing", options.transform));
            StandIn.SetField(options, "renderTexture", new RenderTexture(1920, 1080, 0));
            StandIn.SetField(options, "musicVolumeSlider", UI<Slider>("MusicVolume", suitcase.transform));
            StandIn.SetField(options, "sfxVolumeSlider", UI<Slider>("SFXVolume", suitcase.transform));
            StandIn.SetField(options, "voiceVolumeSlider", UI<Slider>("VoiceVolume", suitcase.transform));
            // The suitcase moves between Hidden and Visible states; the confirmation dialog below
            // moves between Wait and Show.
            StandIn.SetField(options, "suitcaseAnimator", ShowHideAnimator(suitcase.gameObject, "Hidden", "Visible"));
            StandIn.SetField(options, "suitcaseGroup", suitcase);
            StandIn.SetField(options, "resolutionText", UI<Text>("Resolution", suitcase.transform));
            StandIn.SetField(options, "fullscreenText", UI<Text>("Fullscreen", suitcase.transform));
            StandIn.SetField(options, "applyButtonCanvasGroup", UI<CanvasGroup>("Apply", suitcase.transform));
            // MenuButton returns the GameObject, so GetComponent fetches the Button that the field
            // expects.
            StandIn.SetField(options, "resetButton", MenuButton("ResetButton", suitcase.transform, options.OnResetClicked).GetComponent<Button>());
            StandIn.SetField(options, "mainMenuButton", MenuButton("MainMenuButton", suitcase.transform, options.OnMainClicked).GetComponent<Button>());
            StandIn.SetField(options, "quitButton", MenuButton("QuitButton", suitcase.transform, options.OnQuitClicked).GetComponent<Button>());
            // These four buttons get only their handlers; no options field refers to them.
            MenuButton("CloseButton", suitcase.transform, options.BackingClicked);
            MenuButton("NextResolutionButton", suitcase.transform, options.NextResolution);
            MenuButton("FullScreenButton", suitcase.transform, options.ToggleFullScreen);
            MenuButton("ApplyButton", suitcase.transform, options.ApplyClicked);
            StandIn.SetField(options, "familyCountText", UI<Text>("FamilyCount", suitcase.transform));
            StandIn.SetField(options, "puzzleCountText", UI<Text>("PuzzleCount", suitcase.transform));
            StandIn.SetField(options, "audioSource", audio);
            StandIn.SetField(options, "closeClip", AudioClip.Create("Close", 44100, 1, 44100, false));
            StandIn.SetField(options, "openClip", AudioClip.Create("Open", 44100, 1, 44100, false));
            StandIn.SetField(options, "confirmationGroup", confirmation);
            StandIn.SetField(options, "confirmationDialogAnimator", ShowHideAnimator(confirmation.gameObject, "Wait", "Show"));
            StandIn.SetField(options, "confirmationText", UI<Text>("ConfirmationText", confirmation.transform));
            StandIn.SetField(options, "confirmButton", UI<Button>("ConfirmButton", confirmation.transform));
            StandIn.SetField(options, "confirmButtonText", UI<Text>("ConfirmButtonText", confirmation.transform));
            StandIn.SetField(options, "cancelButton", UI<Button>("CancelButton", confirmation.transform));
            StandIn.SetField(options, "cancelButtonText", UI<Text>("CancelButtonText", confirmation.transform));
            return options;
        }

        /// <summary>
        /// A controller that moves between a hidden and a shown state on the "Visible" bool, in
        /// unscaled time, since the options screen pauses the game.
        /// </summary>
        static Animator ShowHideAnimator(GameObject go, string hidden, string shown)
        {
            var animator = go.AddComponent<Animator>();
            animator.updateMode = AnimatorUpdateMode.UnscaledTime;
            var controller = new AnimatorController();
            controller.AddParameter("Visible", AnimatorControllerParameterType.Bool);
            controller.AddParameter("Reset", AnimatorControllerParameterType.Trigger);
            var hide = controller.AddState(hidden, 0.25f, true);
            var show = controller.AddState(shown, 0.25f, true);
            // Setting Visible true moves the hidden state to the shown one; setting it false moves
            // it back.
            hide.AddTransition(show).AddCondition(AnimatorConditionMode.If, 0, "Visible");
            show.AddTransition(hide).AddCondition(AnimatorConditionMode.IfNot, 0, "Visible");
            animator.runtimeAnimatorController = controller;
            return animator;
        }

        static VNLogRollState MakeLogRoll(Transform canvas)
        {
            var logRoll = State<VNLogRollState>("LogRollState", canvas);
            var scroll = UI<ScrollRect>("Scroll", logRoll.transform);
            // Lines is the scroll content, so lines placed under it scroll with it.
            var lines = UI("Lines", scroll.transform);
            var template = UI<Text>("LineTemplate", logRoll.transform);
            // The template sits outside Lines and stays inactive, so it never shows as a log line
            // itself.
            template.gameObject.SetActive(false);
            scroll.content = lines;
            StandIn.SetField(logRoll, "textLinePrefabTemplate", template.gameObject);
            StandIn.SetField(logRoll, "putTheTextLinesHere", lines);
            StandIn.SetField(logRoll, "scrollRect", scroll);
            return logRoll;
        }
    }
}
