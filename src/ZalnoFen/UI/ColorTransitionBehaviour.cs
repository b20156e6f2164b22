using UnityEngine;
using UnityEngine.UI;
using System;

namespace ZalnoFen.UI {

/// <summary>
/// Transitions the color of an image in and out along gradients.
/// </summary>
[ExecuteInEditMode]
[DisallowMultipleComponent]
[RequireComponent(typeof(Image))]
public class ColorTransitionBehaviour : MonoBehaviour {
  
  [SerializeField]
  private LeanTweenType curveIn = LeanTweenType.easeInQuad;
  [SerializeField]
  private LeanTweenType curveOut = LeanTweenType.easeOutQuad;
  [SerializeField]
  private Gradient transitionIn;
  [SerializeField]
  private Gradient transitionOut;
  [SerializeField]
  private float inTime = 0.33f;
  [SerializeField]
  private float outTime = 0.33f;
  
  [HideInInspector]
  [SerializeField]
  [Range(0,1)]
  private float inProgress;
  [HideInInspector]
  [SerializeField]
  [Range(0,1)]
  private float outProgress;
  
  private Image myImage;
  private Material targetMaterial;
  
  private LTDescr inTransition; 
  private LTDescr outTransition;
  private bool isIn;
  
  /// <summary>
  /// Flag indicating whether we're currently in.
  /// </summary>
  public bool IsIn {
    get {
      return isIn;
    }
  }
  
  /// <summary>
  /// If true, we're currently running an in transition.
  /// </summary>
  public bool RunningInTransition {
    get {
      return inTransition != null;
    }
  }

  /// <summary>
  /// If true, we're currently running an out transition.
  /// </summary>
  public bool RunningOutTransition {
    get {
      return outTransition != null;
    }
  }

  protected virtual void Awake() {
    myImage = GetComponent<Image>();
    // The image stays hidden until a transition runs.
    myImage.enabled = false;
  }

  protected virtual void Update() {
  }
  
  /// <summary>
  /// Executes the in transition and enables the image.
  /// </summary>
  /// <param name="timeOverride">Optional duration replacing the default in time.</param>
  /// <param name="onComplete">Callback invoked on completion.</param>
  public LTDescr RunIn(float? timeOverride = null, Action onComplete = null) {
    // A null override uses the inspector time. An override of zero or less skips the tween below.
    var time = timeOverride ?? inTime;
    if (inTransition != null) {
      // A repeat call while the in transition runs returns null and never invokes this call's
      // onComplete.
      return null;
    }
    if (outTransition != null) {
      // Starting in cuts short a running out transition, leaving the image at its mid-fade colour
      // until the first update.
      Cancel();
    }
  
    // Zero, negative or tiny times jump straight to the end of the gradient. The callback runs
    // synchronously, and null is returned, so there is nothing to wait on.
    if (time <= Mathf.Epsilon) {
      inTransition = null;
      myImage.enabled = true;
      myImage.color = transitionIn.Evaluate(1);
      isIn = true;
      if (onComplete != null) {
        onComplete();
      }
      return null;
    }
    
    inTransition = LeanTween.value(gameObject, 0, 1, time)
      .setEase(curveIn)
      .setOnUpdate((f) => {
        // Enabling happens inside the update, so the image appears on the first tween frame rather
        // than at the call.
        myImage.enabled = true;
        myImage.color = transitionIn.Evaluate(f);
      })
      .setOnComplete(() => { 
        // onComplete runs before inTransition is cleared. Inside the callback RunningInTransition
        // is still true, and a RunIn made from it returns null.
        isIn = true;
        if (onComplete != null) {
          onComplete();
        }
        inTransition = null;
      });
    return inTransition;
  }
    
  /// <summary>
  /// Executes the out transition and disables image on completion.
  /// </summary>
  public LTDescr RunOut(float? timeOverride = null, Action onComplete = null) {
    var time = timeOverride ?? outTime;
    if (outTransition != null) {
      return null;
    }
    if (inTransition != null) {
      Cancel();
    }
    // An instant out hides the image without evaluating transitionOut.
    if (time <= Mathf.Epsilon) {
      outTransition = null;
      myImage.enabled = false;
      isIn = false;
      if (onComplete != null) {
        onComplete();
      }
      return null;
    }
    
    outTransition = LeanTween.value(
      gameObject, 0, 1, time)
      .setEase(curveOut)
      .setOnUpdate((f) => {
        // The image stays enabled for the whole fade so the out gradient is visible.
        myImage.color = transitionOut.Evaluate(f);
      })
      .setOnComplete(() => { 
        isIn = false;
        if (onComplete != null) {
          onComplete();
        }
        // The image is disabled after the callback, so the callback still sees it shown.
        myImage.enabled = false;
        outTransition = null;
      });
    return outTransition;
    
  }
  
  /// <summary>
  /// Cancel transitions.
  /// </summary>
  public void Cancel() {
    // Cancelling leaves isIn and the image's colour and visibility as they were mid-transition.
    if (inTransition != null) {
      inTransition.Cancel();
      inTransition = null;
    }
    if (outTransition != null) {
      outTransition.Cancel();
      outTransition = null;
    }
  }
}

} // namespace ZalnoFen.UI
