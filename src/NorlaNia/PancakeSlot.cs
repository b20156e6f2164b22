/*
 * One sprite position in a stack that holds at most one PancakeData. Setting PopulatedData shows
 * that pancake's sprite, or clears the sprite for null.
 */
using System;
using UnityEngine;

namespace NorlaNia {
[RequireComponent(typeof(SpriteRenderer))]
public class PancakeSlot : MonoBehaviour {

    private PancakeData populatedData;
    public PancakeData PopulatedData {
        get {
            return populatedData;
        }
        set {
            populatedData = value;
            // Uses Unity's bool conversion, so a destroyed asset also clears the sprite.
            if (!populatedData) {
                SpriteRenderer.sprite = null;
            } else {
                SpriteRenderer.sprite = populatedData.sprite;
            }
        }
    }

    public bool Populated {
        get {
            return populatedData != null;
        }
    }

    public int PopulatedValue {
        get {
            if (populatedData != null) {
                return populatedData.value;
            }
            // −1 means empty.
            return -1;
        }
    }

    private SpriteRenderer spriteRenderer;
    public SpriteRenderer SpriteRenderer {
        get {
            if (!spriteRenderer) {
                return spriteRenderer = GetComponent<SpriteRenderer>();
            }
            return spriteRenderer;
        }
    }
    public int SlotIndex { 
        get { 
            // Parses the number after "PancakeSlot-" in the GameObject name, so "PancakeSlot-3"
            // gives 3. Any other name throws.
            return Convert.ToInt32(name.Substring("PancakeSlot-".Length));
        } 
    }
    protected void Awake() {
        SpriteRenderer.sprite = null;
    }

    public void Push(PancakeData data) {
        this.PopulatedData = data;
    }

    /// <summary>
    /// Returns the held data and leaves the slot empty.
    /// </summary>
    public PancakeData Pop() {
        var retVal = PopulatedData;
        PopulatedData = null;
        return retVal;
    }
}
}
