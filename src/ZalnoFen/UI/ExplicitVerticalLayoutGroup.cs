using UnityEngine.UI;
using UnityEngine;

namespace ZalnoFen.UI {

/// <summary>
/// Layouts it's clild's strictly using a Vertical layout.
/// </summary>
[AddComponentMenu("Layout/(Explicit) Vertical Layout Group", 200)]
public class ExplicitVerticalLayoutGroup : ExplicitHorizontalOrVerticalLayoutGroup {
  protected ExplicitVerticalLayoutGroup() {}

  /// <summary>
  /// See: ILayoutElement.CalculateLayoutInputHorizontal
  /// </summary>
  public override void CalculateLayoutInputHorizontal() {
    // The base call runs first in the horizontal input pass. The vertical pass below does not
    // repeat it.
    base.CalculateLayoutInputHorizontal();
    // True lays the children out as a single column. Axis 0 is horizontal and axis 1 is vertical.
    CalcAlongAxis(0, true);
  }

  /// <summary>
  /// See: ILayoutElement.CalculateLayoutInputVertical
  /// </summary>
  public override void CalculateLayoutInputVertical() {
    CalcAlongAxis(1, true);
  }

  /// <summary>
  /// See: ILayoutGroup.SetLayoutHorizontal and ILayoutGroup.SetLayoutVertical
  /// </summary>
  public override void SetLayoutHorizontal() {
    // The same true flag is used on both axes, so sizing and placement stay consistent with the
    // column layout.
    SetChildrenAlongAxis(0, true);
  }

  /// <summary>
  /// See: ILayoutGroup.SetLayoutHorizontal and ILayoutGroup.SetLayoutVertical
  /// </summary>
  public override void SetLayoutVertical() {
    SetChildrenAlongAxis(1, true);
  }
}
}
