/*
 * Asset describing one pancake, compared and equated only by its integer value. sprite and
 * grabbedScale carry display data.
 */
using UnityEngine;

namespace NorlaNia {
[CreateAssetMenu(menuName = "Pancake Data", order = 402)]
public class PancakeData : ScriptableObject, System.IComparable, System.IComparable<PancakeData>
{
    public int value = -1;
    public Sprite sprite;
    [SerializeField]
    public float grabbedScale = 1;

    /// <summary>
    /// A null argument counts as smaller, so any pancake compares greater than null. A non-pancake
    /// argument throws.
    /// </summary>
    public int CompareTo(object obj) {
        if (obj == null) return 1;
        var otherPancake = obj as PancakeData;
        if (otherPancake != null) return CompareTo(otherPancake);
        throw new System.ArgumentException("Object is not a PancakeData");
    }

    public int CompareTo(PancakeData other) {
        if (other == null) return 1;
        return value.CompareTo(other.value);
    }

    public override bool Equals(object other) {
        return other != null && other is PancakeData && (other as PancakeData).value == this.value;
    }

    /// <summary>
    /// Matches Equals, since both depend only on value.
    /// </summary>
    public override int GetHashCode() {
        return value;
    }

    /// <summary>
    /// Strictly greater, so a pancake of equal value does not sit above. other must not be null.
    /// </summary>
    public bool SitsAbove(PancakeData other) {
        return value > other.value;
    }
}
}
