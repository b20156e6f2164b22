/*
 * Animates a bubble sort of plates between fixed location objects, ordering them by the top
 * pancake of each plate's stack. Each plate has a LocationLookup, at the same index as in plates,
 * that holds a start location, a stop location and a blend factor. DoSortCoroutine picks swaps and
 * retargets two lookups at a time. Update raises their blend over ALPHA_TRANSIT_TIME and then
 * places every plate from its lookup on every frame. DoSorting starts and stops the coroutine, and
 * ResetLookups must run before Update, which Start ensures.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorlaNia {
public class BubbleSortManager : MonoBehaviour {

    /// <summary>
    /// When true, each plate's child named "Stack" gets the mirror of the plate's z rotation, so
    /// the stack stays level while the plate turns.
    /// </summary>
    public static readonly bool COUNTER_ROTATE_PLATES = true;
    public static readonly float ALPHA_TRANSIT_TIME = 1f;
    public static readonly float TIME_BETWEEN_SWAPS = 3f;

    [SerializeField]
    private GameObject[] plateLocations;
    [SerializeField]
    private GameObject[] plates;
    [SerializeField]
    private bool debugDoSorting;

    /// <summary>
    /// Indexed like plates. stopIndex is the location a plate is heading to, and after ResetLookups
    /// the stop indices form a permutation of the location indices.
    /// </summary>
    private LocationLookup[] lookups;
    private int currentLeftLookup;
    private int currentRightLookup;
    /// <summary>
    /// Seconds since the last swap. DoSortCoroutine resets it to 0, and Update divides it by
    /// ALPHA_TRANSIT_TIME to get the blend.
    /// </summary>
    private float currentAlphaTransit = 1;
    private Coroutine sortingRoutine;
    private bool doSorting;

    /// <summary>
    /// Acts only on a change of state: false to true starts a sort coroutine, and true to false
    /// stops it. Repeating the current value only reassigns the flag.
    /// </summary>
    public void DoSorting(bool b) {
        if (b && !doSorting) {
            if (sortingRoutine != null) {
                Debug.LogWarning("sortingRoutine should not be non-null here!");
                StopCoroutine(sortingRoutine);
            }
            sortingRoutine = StartCoroutine(DoSortCoroutine());
        }
        if (!b && doSorting && sortingRoutine != null) {
            StopCoroutine(sortingRoutine);
            sortingRoutine = null;
        }
        doSorting = b;
    }

    void Start() {
        ResetLookups();
    }

    /// <summary>
    /// Plate i is put fully at location i, because alpha 1 ignores the start index of 0. plates
    /// must be at least as long as plateLocations, because Update indexes both with the same i.
    /// </summary>
    public void ResetLookups() {
        lookups = new LocationLookup[plateLocations.Length];
        for (int i = 0; i < lookups.Length; ++i) {
            lookups[i] = new LocationLookup(0, i, 1);
        }
    }

    void Update() {
        if (doSorting) {
            currentAlphaTransit += Time.deltaTime;
            // Example: with ALPHA_TRANSIT_TIME 1, 0.5 s after a swap both moving plates get alpha
            // 0.5, halfway between their start and stop locations. The value holds at 1 after one
            // second.
            var clampedAlphaTransit = Mathf.Clamp(currentAlphaTransit / ALPHA_TRANSIT_TIME, 0, 1);
            lookups[currentLeftLookup].alpha = clampedAlphaTransit;
            lookups[currentRightLookup].alpha = clampedAlphaTransit;
        }
        for (int i = 0; i < plateLocations.Length; i++) {
            lookups[i].UpdateGameObjectTransform(plates[i], plateLocations);
        }
    }

    private class LocationLookup {
        public int startIndex;
        public int stopIndex;
        public float alpha;

        public LocationLookup(int start, int stop, float a) {
            startIndex = start;
            stopIndex = stop;
            alpha = Mathf.Clamp(a, 0, 1);
        }

        public void UpdateGameObjectTransform(GameObject plate, GameObject[] locations) {
            // The position is built as a weighted sum, (1-alpha)·start + alpha·stop. With alpha
            // 0.25 the plate sits 75% of the way toward the start location.
            plate.transform.position = Vector3.zero;
            plate.transform.position += (1-alpha) * locations[startIndex].transform.position;
            plate.transform.position += alpha * locations[stopIndex].transform.position;
            plate.transform.rotation = Quaternion.Lerp(locations[startIndex].transform.rotation, locations[stopIndex].transform.rotation, alpha);
            if (COUNTER_ROTATE_PLATES) {
                var stack = plate.transform.Find("Stack").gameObject;
                var u = plate.transform.eulerAngles;
                // Only z is mirrored, so a plate at z 30 gives its stack a local z of 330 (that
                // is, -30), which cancels the plate's tilt. x and y are copied unchanged.
                u.z = 360 - u.z;
                stack.transform.localEulerAngles = u;
            }
        }
    }

    /// <summary>
    /// Returns the plate index whose stop location is i, or -1 if no lookup stops there.
    /// </summary>
    int FindStackMappingToLocation(int i) {
        for (int j = 0; j < lookups.Length; j++) {
            if (lookups[j].stopIndex == i) {
                return j;
            }
        }
        return -1;
    }

    /// <summary>
    /// Each pass of the while loop is one bubble-sort pass over adjacent locations. A swap happens
    /// when the left stack is empty and the right one is not, or when the left top pancake compares
    /// greater, so empty plates drift to the right. Each swap is followed by a wait of
    /// TIME_BETWEEN_SWAPS. A pass with no swaps also waits, then scans again, so the loop keeps
    /// running until DoSorting(false).
    /// </summary>
    IEnumerator DoSortCoroutine() {
        while (true) {
            var swapped = false;
            for (int i = 0; i < lookups.Length-1; i++) {
                var stackIdx = FindStackMappingToLocation(i);
                var stackIdxP1 = FindStackMappingToLocation(i + 1);
                var a = plates[stackIdx].GetComponent<PancakePlate>().GetStack();
                var b = plates[stackIdxP1].GetComponent<PancakePlate>().GetStack();
                var dataA = a.TopData;
                var dataB = b.TopData;
                if ((dataA == null && dataB != null) || 
                    (dataB != null && dataA != null &&
                    dataA.CompareTo(dataB) > 0)) {
                    swapped = true;
                    currentLeftLookup = stackIdx;
                    currentRightLookup = stackIdxP1;
                    currentAlphaTransit = 0;
                    // Both plates start from the location they last stopped at and exchange
                    // targets. Alpha 0, together with currentAlphaTransit 0 above, makes Update
                    // animate them from there.
                    lookups[stackIdx].startIndex = lookups[stackIdx].stopIndex;
                    lookups[stackIdx].stopIndex = i+1;
                    lookups[stackIdx].alpha = 0;
                    lookups[stackIdxP1].startIndex = lookups[stackIdxP1].stopIndex;
                    lookups[stackIdxP1].stopIndex = i;
                    lookups[stackIdxP1].alpha = 0;
                    yield return new WaitForSeconds(TIME_BETWEEN_SWAPS);
                }
            }
            if (!swapped) {
                yield return new WaitForSeconds(TIME_BETWEEN_SWAPS);
            }
        }
    }
}
}
