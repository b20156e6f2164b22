using UnityEngine.UI;
using UnityEngine;

namespace ZalnoFen.UI {

/// <summary>
/// Layouts it's clild's strictly using a Horizontal layout.
/// </summary>
[AddComponentMenu("Layout/(Explicit) Horizontal Layout Group", 200)]
public class ExplicitHorizontalLayoutGroup : ExplicitHorizontalOrVerticalLayoutGroup {
  protected ExplicitHorizontalLayoutGroup() {}

  /// <summary>
  /// See: ILayoutElement.CalculateLayoutInputHorizontal
  /// </summary>
  public override void CalculateLayoutInputHorizontal() {
    // The base call runs first in the horizontal input pass. The vertical pass below does not
    // repeat it.
    base.CalculateLayoutInputHorizontal();
    // False lays the children out as a single row. Axis 0 is horizontal and axis 1 is vertical.
    CalcAlongAxis(0, false);
  }

  /// <summary>
  /// See: ILayoutElement.CalculateLayoutInputVertical
  /// </summary>
  public override void CalculateLayoutInputVertical() {
    CalcAlongAxis(1, false);
  }

  /// <summary>
  /// See: ILayoutGroup.SetLayoutHorizontal and ILayoutGroup.SetLayoutVertical
  /// </summary>
  public override void SetLayoutHorizontal() {
    // The same false flag is used on both axes, so sizing and placement stay consistent with the
    // row layout.
    SetChildrenAlongAxis(0, false);
  }

  /// <summary>
  /// See: ILayoutGroup.SetLayoutHorizontal and ILayoutGroup.SetLayoutVertical
  /// </summary>
  public override void SetLayoutVertical() {
    SetChildrenAlongAxis(1, false);
  }
}
}
