/*
 * Each frame, enables the behaviour only while the event system's selected object is one of the
 * listed selectables. It does nothing while either field is unset or the list is empty.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;

namespace ZalnoFen.UI {

public class EnableIfAnySelected : MonoBehaviour {
  
  [SerializeField]
  private Selectable[] selectables;
  [SerializeField]
  private Behaviour behaviour;
  
  protected virtual void Update() {
    if (selectables == null || selectables.Length == 0 || !behaviour) { return; }
    var selected = EventSystem.current.currentSelectedGameObject;
    behaviour.enabled = selectables
      .Any((s) => s.gameObject == selected);
  }

}
} // namespace ZalnoFen.UI
