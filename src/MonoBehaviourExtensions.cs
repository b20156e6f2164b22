/*
 * Starts several coroutines at once on one behaviour and returns a single coroutine that ends once
 * all of them have ended, so a caller can yield on the whole group.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class MonoBehaviourExtensions {
    public static Coroutine StartCoroutines(this MonoBehaviour behaviour, 
                               params IEnumerator[] continuations)
    {
        // The cast selects the enumerable overload; without it, the call would resolve back to
        // this params overload.
        return StartCoroutines(behaviour, (IEnumerable<IEnumerator>) continuations);
    }

    public static Coroutine StartCoroutines(this MonoBehaviour behaviour, 
                               IEnumerable<IEnumerator> continuations)
    {
        List<Coroutine> cors = new List<Coroutine>();
        foreach (IEnumerator c in continuations) {
            // Null entries are skipped, not started.
            if (c == null) continue;
            Coroutine cor = behaviour.StartCoroutine(c);
            cors.Add(cor);
        }
        // All coroutines already run in parallel, so waiting on them in turn lasts as long as the
        // longest one, not the sum. With no non-null entries, the returned coroutine finishes at
        // once.
        return behaviour.StartCoroutine(RunAll(behaviour, cors));
    }

    static IEnumerator RunAll(MonoBehaviour behaviour, 
                              IEnumerable<Coroutine> coroutines) {
        foreach (Coroutine inner in coroutines) {
            if (inner != null) yield return inner;
        }
    }
}
