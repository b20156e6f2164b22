using UnityEngine.UI;

namespace ZalnoFen.UI {

/// <summary>
/// Base of the explicit layout groups: lays out children along one axis, as the horizontal or
/// vertical layout group does.
/// </summary>
public abstract class ExplicitHorizontalOrVerticalLayoutGroup : HorizontalOrVerticalLayoutGroup {
  protected ExplicitHorizontalOrVerticalLayoutGroup() {}
}
}
