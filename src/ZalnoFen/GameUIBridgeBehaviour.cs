/*
 * Points the canvas on this object at the UI camera's Camera in screen-space-camera mode, using
 * planeDistance and the named sorting layer. This happens for the camera present at Awake and for
 * each later one raised through OnEnter.
 */
using UnityEngine;

namespace ZalnoFen {

[ExecuteInEditMode]
public class GameUIBridgeBehaviour : MonoBehaviour {
  
  public static GameUIBridgeBehaviour Instance { get; private set; }
  
  public float planeDistance = 190f;
  public string sortingLayerName = "Default";
  public bool setScreenSpaceMode = true;
  
  public virtual void CommandButtonPressed() {
  }
  
  protected virtual void Awake() {
    Instance = this;
    if (setScreenSpaceMode) {
      UICameraBehaviour.OnEnter += CollectUICamera;
      // Covers a camera that entered before this subscription; a missing camera is skipped by the
      // check in CollectUICamera.
      CollectUICamera(UICameraBehaviour.Instance);
    }
  }
  
  protected virtual void FixedUpdate() {
  }
  
  protected virtual void OnDestroy() {
    UICameraBehaviour.OnEnter -= CollectUICamera;
    if (Instance == this) {
      Instance = null;
    }
  }
  
  protected virtual void CollectUICamera(UICameraBehaviour cam) {
    var rootCanvas = GetComponent<Canvas>();
    if (setScreenSpaceMode && cam && rootCanvas) {
      rootCanvas.renderMode = RenderMode.ScreenSpaceCamera;
      rootCanvas.worldCamera = cam.GetComponent<Camera>();
      rootCanvas.planeDistance = planeDistance;
      if (!string.IsNullOrEmpty(sortingLayerName)) {
        rootCanvas.sortingLayerName = sortingLayerName;
      }
    }
  }

}
}
