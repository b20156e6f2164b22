/*
 * Each frame, enables the behaviour only while the given selectable's object is the event system's
 * current selection; nothing changes until both fields are set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace ZalnoFen.UI {

public class EnableIfSelected : MonoBehaviour {
  
  [SerializeField]
  private Selectable selectable;
  [FormerlySerializedAs("image")]
  [SerializeField]
  private Behaviour behaviour;
  
  protected virtual void Update() {
    if (!selectable || !behaviour) { return; }
    behaviour.enabled = EventSystem.current.currentSelectedGameObject == selectable.gameObject;
  }

}
} // namespace ZalnoFen.UI
