/*
 * Provides a coroutine that starts an animator state, waits one frame, then yields each frame
 * until layer 0 reports a normalized time of at least 1.
 */
using UnityEngine;
using System.Collections;

public static class AnimatorExtensions {
    public static IEnumerator PlayAsync(this Animator animator, string stateName) {
        float time = 0f;
        animator.Play(stateName);

        yield return new WaitForEndOfFrame();

        while (time < 1f) {
            time = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            yield return false;
        }
    }
}
