using System.Collections.Generic;
using UnityEngine;

namespace ZalnoFen {

/// <summary>
/// Holds font mappings used to trigger the font replacement of text
/// on instantiation.
/// </summary>
public class FontMapDepot : MonoBehaviour {

  /// <summary>
  /// A singleton instance of this depot component.
  /// </summary>
  public static FontMapDepot Instance { get; private set; }

  /// <summary>
  /// Font mappings in-use by this depot.
  /// </summary>
  [SerializeField]
  private List<FontMapping> mappings = new List<FontMapping>();

  /// <summary>
  /// A mapping between one font and another font.
  /// </summary>
  [System.Serializable]
  public class FontMapping {
    /// <summary>
    /// The original font to replace.
    /// </summary>
    public Font       original;
    /// <summary>
    /// The replacement font.
    /// </summary>
    public Font       replacement;
    /// <summary>
    /// The replacement maybe font size.
    /// </summary>
    public MaybeInt   replacementSize;
    /// <summary>
    /// Replacement maybe line height.
    /// </summary>
    public MaybeFloat replacementLineHeight;
  }

  /// <summary>
  /// Find replacements in the depot for the given font.
  /// </summary>
  /// <param name="source">
  /// The source font to find replacements pair for.
  /// </param>
  public FontMapping GetReplacement(Font source) {
    // This is a linear scan, and the first mapping whose original matches wins. Later duplicate
    // entries for the same font are never returned.
    for (int i = 0; i < mappings.Count; i++) {
      if (mappings[i].original == source) {
        return mappings[i];
      }
    }
    // Null means the font has no mapping, so callers must handle null.
    return null;
  }

  /// <summary>
  /// Initialise a new static instance of this component.
  /// </summary>
  protected virtual void Awake() {
    // The most recently woken depot replaces any earlier one as Instance.
    Instance = this;
  }

  /// <summary>
  /// Update this depot.
  /// </summary>
  protected virtual void Update() {
  }

}

} // namespace ZalnoFen
