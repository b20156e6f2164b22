/*
 * Fills a fixed array of slots from the bottom up. topPopulatedIdx is the highest filled slot, or
 * −1 when the stack is empty, so Count is that index plus one.
 */
using UnityEngine;

namespace NorlaNia {
public class PancakeStack : MonoBehaviour {

    [SerializeField]
    PancakeData[] pancakes;
    [SerializeField]
    PancakeSlot[] slots;

    int topPopulatedIdx = -1;

    public int Count {
        get {
            return topPopulatedIdx + 1;
        }
    }

    public PancakeSlot TopPopulated {
        get {
            if (topPopulatedIdx == -1) return null;
            return slots[topPopulatedIdx];
        }
    }

    public PancakeData TopData {
        get {
            return TopPopulated?.PopulatedData;
        }
    }

    protected void Awake() {
    }

    /// <summary>
    /// An empty stack accepts any pancake. Otherwise the new value must be strictly larger, so
    /// values increase toward the top.
    /// </summary>
    public bool CanPush(PancakeData data) {
        var top = TopData;
        if (top == null) return true;
        return data.SitsAbove(top);
    }

    /// <summary>
    /// An empty stack returns null and leaves the index unchanged.
    /// </summary>
    public PancakeData Pop() {
        PancakeData retVal = null;
        if (TopPopulated != null) {
            retVal = TopPopulated.Pop();
            topPopulatedIdx--;
        }
        return retVal;
    }

    /// <summary>
    /// Does not check CanPush. When every slot is filled, the index runs past the array and throws
    /// IndexOutOfRangeException.
    /// </summary>
    public void Push(PancakeData data) {
        topPopulatedIdx++;
        slots[topPopulatedIdx].PopulatedData = data;
    }

    public bool SlotFilled(int idx) {
        return slots[idx].Populated;
    }
}
}
