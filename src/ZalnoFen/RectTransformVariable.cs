/*
 * Fungus variable type that stores a RectTransform, listed under Other.
 */
using System;
using UnityEngine;
using Fungus;

namespace ZalnoFen {
[System.Serializable]
[VariableInfo("Other", "RectTransform")]
[AddComponentMenu("")]
public class RectTransformVariable : VariableBase<RectTransform> {}
}
