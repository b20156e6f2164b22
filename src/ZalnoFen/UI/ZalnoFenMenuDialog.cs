using UnityEngine;

namespace ZalnoFen.UI {

/// <summary>
/// A menu dialog which carries ZalnoFen's default payload.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class ZalnoFenMenuDialog : ZalnoFenMenuDialog<OptionPayload> {
}

} // namespace ZalnoFen.UI
