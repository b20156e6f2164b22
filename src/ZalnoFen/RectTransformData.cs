/*
 * Holds a RectTransform either directly or through a Fungus variable. When the variable reference
 * is set, reads, writes and descriptions all go to the variable instead of the direct value.
 */
using System;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using Fungus;

namespace ZalnoFen {
/// <summary>
/// Container for a RectTransform as a variable or value.
/// </summary>
[Serializable]
public struct RectTransformData {
  public RectTransformData(RectTransform v) {
    rectTransformVal = v;
    rectTransformRef = null;
  }

  [SerializeField]
  [VariableProperty(typeof(RectTransformVariable))]
  public RectTransformVariable rectTransformRef;

  [SerializeField]
  public RectTransform rectTransformVal;

  public static implicit operator RectTransform(RectTransformData rectTransformData) {
    return rectTransformData.Value;
  }

  public RectTransform Value {
    // A null reference falls back to the direct field, so a value built with the constructor reads
    // back the transform it was given.
    get { return (rectTransformRef == null) ? rectTransformVal : rectTransformRef.Value; }
    set {
      if (rectTransformRef == null) {
        rectTransformVal = value;
      } else {
        rectTransformRef.Value = value;
      }
    }
  }

  public string GetDescription() {
    if (rectTransformRef == null) {
      return rectTransformVal.ToString();
    } else {
      return rectTransformRef.Key;
    }
  }
}

} // namespace ZalnoFen
