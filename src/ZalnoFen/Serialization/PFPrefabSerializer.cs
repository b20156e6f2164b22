/*
 * Gives every PFUniqueId in this object's hierarchy its guid and registry entry when the object
 * wakes, including in edit mode. The walk descends depth-first from the root.
 */
using UnityEngine;

namespace ZalnoFen.Serialization {
  /// <summary>
  /// Initializes every unique id in this object's hierarchy.
  /// </summary>
  [ExecuteInEditMode]
  public class PFPrefabSerializer : MonoBehaviour {
    protected virtual void Awake() {
      EnsureHierarchy();
    }

    protected virtual void Start() {

    }

    protected virtual void Update() {


    }

    void EnsureHierarchy() {
      EnsureVisit(this.transform);
    }

    void EnsureVisit(Transform transform) {
      var id = transform.GetComponent<PFUniqueId>();
      // Only objects that carry a PFUniqueId are descended into, so a child without one stops the
      // walk for its whole subtree.
      if (id) {
        id.Initialize();
        foreach (Transform t in transform) {
          EnsureVisit(t);
        }
      }
    }
  }
}
