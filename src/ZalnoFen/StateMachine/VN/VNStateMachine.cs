/*
 * Singleton async state machine that holds inspector references to each UI state of the game. Some
 * states are exposed through interfaces. Awake passes the inverted animation scale to
 * LeanTweenDescription and registers the instance, and OnDestroy clears it only if this object is
 * still registered. UnlockAchievement reports full progress for a named achievement through the
 * active Unity social platform.
 */
using UnityEngine;
using ZalnoFen.StateMachine.Title;

namespace ZalnoFen.StateMachine.VN {
  public class VNStateMachine : AsyncStateMachine {
    [SerializeField]
    private AsyncStateBehaviour titleCardState;

    [SerializeField]
    private AsyncStateBehaviour loadingState;

    [SerializeField]
    private AsyncStateBehaviour mainMenuState;

    [SerializeField]
    private AsyncStateBehaviour gameState;


    [SerializeField]
    private AsyncStateBehaviour saveLoadState;

    [SerializeField]
    private AsyncStateBehaviour optionsState;

    [SerializeField]
    private AsyncStateBehaviour creditsState;

    [SerializeField]
    private AsyncStateBehaviour logRollState;

    [SerializeField]
    private GenericConfirmationOverlay confirmationOverlayState;

    public static VNStateMachine Instance { get; private set; }

    public AsyncStateBehaviour TitleCardState {
      get {
        return titleCardState;
      }
    }

    /// <summary>
    /// The "as" cast returns null when the assigned behaviour does not implement the interface, so
    /// callers must handle null.
    /// </summary>
    public IVNLoadingState LoadingState {
      get {
        return loadingState as IVNLoadingState;
      }
    }

    public AsyncStateBehaviour MainMenuState {
      get {
        return mainMenuState;
      }
    }

    public IVNGameState GameState {
      get {
        return gameState as IVNGameState;
      }
    }


    public AsyncStateBehaviour SaveLoadState {
      get {
        return saveLoadState;
      }
    }

    public IVNOptionsState OptionsState {
      get {
        return optionsState as IVNOptionsState;
      }
    }

    public AsyncStateBehaviour CreditsState {
      get {
        return creditsState;
      }
    }

    public ILogRollState LogRollState {
      get {
        return logRollState as ILogRollState;
      }
    }

    public GenericConfirmationOverlay ConfirmationOverlayState {
      get {
        return confirmationOverlayState;
      }
    }

    [Range(0f, 100f), SerializeField]
    private float uiAnimationScale = 1f;

    /// <summary>
    /// Inverts the inspector value: 2 gives 0.5 and 0.5 gives 2. Zero is returned as 0 rather than
    /// dividing by zero.
    /// </summary>
    public float UIAnimationScale {
      get {
        if (uiAnimationScale == 0.0) {
          return 0;
        }
        return 1f / uiAnimationScale;
      }
    }

    public void UnlockAchievement(string achievementName) {
      try {


        // An empty name or the absence of a social platform returns silently. Any exception from
        // reporting is logged, never thrown to the caller.
        if (string.IsNullOrEmpty(achievementName) || UnityEngine.Social.Active == null) {
          return;
        }

        
        Debug.Log("Unlocking Achievement: " + achievementName);

        UnityEngine.Social.Active.ReportProgress(achievementName, 100.0, (completed) => {
          Debug.LogFormat("ReportProgress callback {0}: {1}", achievementName, completed);
        });
      } catch (System.Exception ex) {
        Debug.LogException(ex);
      }
    }

    protected override void Awake() {
      base.Awake();
      // Runs after the base Awake and before Instance is set; it assigns the inverted value, not
      // the raw inspector number.
      LeanTweenDescription.Scale = UIAnimationScale;

      Instance = this;
    }

    protected virtual void OnDestroy() {
      if (Instance == this) {
        Instance = null;
      }
    }
  }
}
