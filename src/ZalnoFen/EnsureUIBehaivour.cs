using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ZalnoFen {
  /// <summary>
  /// A layer-check helper that asserts a UI scene
  /// is loaded additively which holds the expected components.
  /// </summary>
  [ExecuteInEditMode]
  public abstract class EnsureUIBehaivour : MonoBehaviour {

    /// <summary>
    /// Gets the UI scene path.
    /// </summary>
    /// <returns>The UI scene path.</returns>
    protected abstract string UIScenePath { get; }

    /// <summary>
    /// Gets the full path to the scene.
    /// </summary>
    protected virtual string UISceneFullPath {
      get {
        // For example, UIScenePath "Scenes/UI" gives "Assets/Scenes/UI.unity", which is compared
        // against each loaded scene's path.
        return "Assets/" + UIScenePath + ".unity";
      }
    }
  
    /// <summary>
    /// Initialise this instance.
    /// </summary>
    protected virtual void Awake() {
      var uiSceneLoaded = false;
      // The UI scene is matched by its full asset path among all loaded scenes, and the search
      // stops at the first match.
      for (int i = 0; i < SceneManager.sceneCount && !uiSceneLoaded; i++) {
        uiSceneLoaded = SceneManager.GetSceneAt(i).path == UISceneFullPath;
      }
      if (!uiSceneLoaded) {
        if (string.IsNullOrEmpty(UIScenePath)) {
          Debug.LogError("No UI scene found, but also no path provided; failing!", gameObject);
          return;
        }
        // The scene is loaded additively so the scene holding this behaviour stays loaded.
        SceneManager.LoadScene(UIScenePath, LoadSceneMode.Additive);
      }
    }
 
    /// <summary>
    /// Raises the start event.
    /// </summary>
    protected virtual void Start() {
    }

  }

} // namespace ZalnoFen
