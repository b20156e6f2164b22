/*
 * A loading-screen state that swaps game scenes additively. TransitionToGameScene and
 * TransitionToGameSceneWithSaveFile enter this state first. Once it has entered, they unload every
 * scene except GlobalUI, finish an async load and hand control to the game state.
 * TransitionThroughAndUnload passes through this state only to unload the current game scene
 * before going to its target. Async loads are cached per scene name in loadingOps with activation
 * held back. This lets BeginPreload start a load early and a later transition reuse it. readyToPop
 * marks which scenes may activate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZalnoFen.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZalnoFen.StateMachine.VN
{
	public class VNLoadingState : AsyncStateBehaviour, IVNLoadingState
	{
		[SerializeField]
		private float debugTime;
		/// <summary>
		/// The scene a transition is heading to, exposed as NextSceneName and cleared once loading
		/// completes.
		/// </summary>
		private string waitingSceneName;
		private string waitingSaveFile;
		/// <summary>
		/// Per scene name, whether activation is allowed. It is set after this state has entered
		/// and reset after activation.
		/// </summary>
		private Dictionary<string, bool> readyToPop = new Dictionary<string, bool>();
		private Dictionary<string, AsyncOperation> loadingOps = new Dictionary<string, AsyncOperation>();

		public bool HasGameScene
		{
			// Unity's object-to-bool conversion makes this false when no GameScene exists or it
			// has been destroyed.
			get { return GameScene.Instance; }
		}

		protected override void Awake()
		{
			// Don't show it at the start of the game
			gameObject.SetActive(false);
			DisableInteraction();
		}

		protected virtual void Start() {}

		public virtual IEnumerator UnloadGameScene(string unloadMe = null, string protectMe = null)
		{
			var allScenes = SceneManager.GetAllScenes();
			for(int i = 0; i < allScenes.Length; i++)
			{
				var scene = allScenes[i];
				// GlobalUI and protectMe are always kept. With unloadMe null, every other scene is
				// unloaded; otherwise only the scene with that name is.
				if (scene.name == "GlobalUI" || scene.name == protectMe)
				{
					// ignore
				}
				else
				{
					if(unloadMe == null || scene.name == unloadMe)
					{
						var unloadOp = SceneManager.UnloadSceneAsync(scene.buildIndex);
						unloadOp.priority = -20;
						// Unloads run one at a time. After them, unused assets are released and
						// dead ids cleared.
						yield return unloadOp;
					}
				}
			}
			yield return Resources.UnloadUnusedAssets();
			PFUniqueId.ClearDeadIds();
			yield return null;
		}
		public virtual void TransitionThroughAndUnload(IAsyncState targetState, bool force = false, Action completeListener = null)
		{
			// Without a GameScene there is nothing to unload, so the target is entered directly.
			if(GameScene.Instance)
			{
				// Started on the state machine because this object is set inactive in Awake and
				// may not be active yet when this is called.
				VNStateMachine.Instance.StartCoroutine(TransitionThroughAndUnloadInternal(targetState, force, completeListener));
			}
			else
			{
				VNStateMachine.Instance.TransitionToState(targetState, force, completeListener);
			}
		}
		private IEnumerator TransitionThroughAndUnloadInternal(IAsyncState targetState, bool force, Action completeListener)
		{
			// Wait
			VNStateMachine.Instance.TransitionToState(VNStateMachine.Instance.LoadingState);
			// wait
			yield return VNStateMachine.Instance.WaitForNewStateEnter();

			yield return UnloadGameScene();
			yield return VNStateMachine.Instance.WaitForLastStateExit();

			yield return null;

			VNStateMachine.Instance.TransitionToState(targetState, force, completeListener);
		}
		public virtual void BeginPreload(string sceneName, Action<float> progressListener = null)
		{
			Debug.Log("BeginPreload(" + sceneName + ")");
			// Only starts or reuses the async load. Activation stays held until a transition into
			// this state marks the scene ready.
			GetLoadingOp(sceneName);
		}
		public virtual void TransitionToGameSceneWithSaveFile(Action<float> progressListener = null, Action completeListener = null)
		{
			var sceneName = SaveDepot.Instance.GetScenePath();
			// Find scene name
			if(string.IsNullOrEmpty(sceneName))
			{
				Debug.LogError("No scene name found for save file!!", gameObject);
				return;
			}
			waitingSceneName = sceneName;
			waitingSaveFile = sceneName;
			// The callback runs once this state has entered. That permits activation and starts
			// the load coroutine.
			VNStateMachine.Instance.TransitionToState(this, completeListener: 
				() =>
				{
					readyToPop[sceneName] = true;
					StartCoroutine(TransitionToGameSceneInternal(sceneName, completeListener));
				});
		}
		public string NextSceneName
		{
			get
			{
				return waitingSceneName;
			}
		}
		public bool WaitingOnSaveFile
		{
			get
			{
				return !string.IsNullOrEmpty(waitingSaveFile);
			}
		}
		public virtual void TransitionToGameScene(string sceneName, bool force = false, Action<float> progressListener = null, Action completeListener = null)
		{
			waitingSceneName = sceneName;
			VNStateMachine.Instance.TransitionToState(this, force, completeListener: 
				() =>
				{
					readyToPop[sceneName] = true;
					VNStateMachine.Instance.StartCoroutine(TransitionToGameSceneInternal(sceneName, completeListener));
				});
		}
		private AsyncOperation GetLoadingOp(string sceneName)
		{
			AsyncOperation op = null;
			// An in-flight load for the same scene is reused, so a preload and a transition never
			// start two loads. New loads are additive with activation held back.
			if(loadingOps.ContainsKey(sceneName) && loadingOps[sceneName] != null)
			{
				// already loading! woah boy
				op = loadingOps[sceneName];
			}
			else
			{
				Debug.Log("LoadingState: Loader kicking off async load for " + sceneName);
				op = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
				op.allowSceneActivation = false;
				loadingOps[sceneName] = op;
			}
			return op;
		}
		private IEnumerator TransitionToGameSceneInternal(string sceneName, Action completeListener)
		{
			// Waits until this loading state is fully entered before touching any scenes.
			yield return VNStateMachine.Instance.WaitForNewStateEnter();

			// Clean it up - do this to free up memory!
			yield return UnloadGameScene();

			yield return null;
			var asyncOp = GetLoadingOp(sceneName);
			// Guarantees at least one pass of frames before activation is allowed.
			var first = true;
			do
			{
				Debug.LogFormat("LoadingState: Loading progress of {0}: {1}", sceneName, asyncOp.progress);
				bool ready = false;
				readyToPop.TryGetValue(sceneName, out ready);
				// With activation disabled, Unity stops the operation at progress 0.9 and never
				// reports isDone. For that reason, this test uses 0.9 and the loop waits on isDone
				// after activation is allowed.
				if(!first && (asyncOp.progress >= 0.9f) && ready)
				{
					// The only way to get out of this state...
					if(Application.isEditor && debugTime > 0f)
					{
						// In the editor, debugTime adds an artificial delay before activation.
						yield return new WaitForSecondsRealtime(debugTime);
					}
					asyncOp.allowSceneActivation = true;
				}
				first = false;
				yield return null;
				yield return null;
			}
			while (!asyncOp.isDone);

			// Reset
			readyToPop[sceneName] = false;
			// Remove its own Op
			loadingOps.Remove(sceneName);

			// We actually don't care about this scene - just its game scene!
			var gameScene = GameScene.Instance;
			
			// Get data to prepare
			if (gameScene)
			{
				// make it active before we do our extra stuff
				SceneManager.SetActiveScene(gameScene.gameObject.scene);
				// now do the transition anyway... even potentially to a save state
				VNStateMachine.Instance.GameState.TransitionInto();
			}
			else
			{
				Debug.LogError("LoadingState: No GameScene found in loaded scene!!!");
			}
			// Clearing these makes WaitingOnSaveFile false and NextSceneName null again.
			waitingSceneName = null;
			waitingSaveFile = null;

			// Invoked only after the game-state transition has been requested, so callers run with
			// the new scene loaded.
			completeListener?.Invoke();
		}
	}
}
