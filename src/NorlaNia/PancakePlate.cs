/*
 * Connects one PancakeStack to a PlayMaker FSM. It pushes and pops pancakes, moves a popped
 * pancake into the FSM object variable "liveData" and back again, and tracks a target stack size
 * that RoundComplete compares with the stack count. trainEffect is read by
 * ForwardBackwardTrainFlipper.AlterMovementForPlate.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace NorlaNia {
public class PancakePlate : MonoBehaviour {
    [SerializeField]
    PlayMakerFSM gameFSM;
    [SerializeField]
    PancakeStack stack;
    [SerializeField]
    PancakeData[] allPancakeDatas;
    [SerializeField]
    bool targetPlate;
    [SerializeField]
    public int trainEffect = 0;
    
    public bool RoundComplete {
        get {
            return TargetStackCount == stack.Count;
        }
    }

    private FsmObject LiveDataVar {
        get {
            return gameFSM.FsmVariables.FindFsmObject("liveData");
        }
    }

    public int TargetStackCount { get; set; }

    public int GetTargetStackCount() {
        return TargetStackCount;
    }

    public void SetTargetStackCount(int value)
    {
        TargetStackCount = value;
    }

    public PancakeStack GetStack() {
        return stack;
    }

    /// <summary>
    /// Pushes the first count entries of allPancakeDatas in array order, without checking CanPush.
    /// count must not exceed the array length or the stack's slot count.
    /// </summary>
    public void PopulateStack(int count) {
        for (int i = 0; i < count; i++) {
            Push(allPancakeDatas[i]);
        }
    }

    public void SubtractTargetCount(int count) {
        TargetStackCount -= count;
    }

    public void PrepRound1() {
        PopulateStack(6);
    }

    /// <summary>
    /// Pops until the stack returns null, that is until it is empty, and returns how many pancakes
    /// were removed.
    /// </summary>
    public int ClearAll() {
        int count = 0;
        while (Pop() != null) {
            count++;
        }
        return count;
    }

    /// <summary>
    /// On an empty stack this stores null in liveData.
    /// </summary>
    public void PopToLiveData() {
        var popped = Pop();
        LiveDataVar.Value = popped;
    }

    public void PushLiveData() {
        // Does nothing when liveData is empty. The push skips CanPush, so the caller handles
        // ordering.
        if (LiveDataVar.Value != null) {
            Push(LiveDataVar.Value as PancakeData);
            LiveDataVar.Value = null;
        }
    }

    public bool CanPush(PancakeData data) {
        return stack.CanPush(data);
    }

    public PancakeData Pop() {
        return stack.Pop();
    }

    public void Push(PancakeData data) {
        stack.Push(data);
    }
}
}
