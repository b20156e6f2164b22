using UnityEngine;
using UnityEngine.UI;

namespace ZalnoFen.UI {

public class ColorInheriter : MonoBehaviour {
  
  [SerializeField]
  private Graphic sourceGraphic;
  [SerializeField]
  private Graphic targetGraphic;

  private Color sourceGraphicColor;
  private Color sourceRendererColor;
  private Color targetColor;

  /// <summary>
  /// This runs in LateUpdate so colour changes made to the source during Update are copied in the
  /// same frame. It does nothing until both graphics are assigned.
  /// </summary>
  protected virtual void LateUpdate() {
    if (!sourceGraphic || !targetGraphic) { return; }
    targetColor = targetGraphic.color;
    sourceGraphicColor = sourceGraphic.color;
    sourceRendererColor = sourceGraphic
      .GetComponent<CanvasRenderer>()
      .GetColor();
    // Assigning every frame overrides any colour set on the target elsewhere earlier in the frame.
    // The renderer's tint (a selectable's colour transition) is part of the visible colour.
    targetGraphic.color = sourceGraphicColor * sourceRendererColor;
  }
}

}
