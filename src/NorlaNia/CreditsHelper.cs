/*
 * Runs the credit panes in order as a coroutine: each pane gets a two-second fade in, a two-second
 * hold and a two-second fade out before the next pane starts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZalnoFen;

namespace NorlaNia {
    public class CreditsHelper : MonoBehaviour {
        [SerializeField]
        CreditsMandy mandy;
        [SerializeField]
        CanvasGroup rootGroup;
        [SerializeField]
        CanvasGroup[] creditsPanes;



        public IEnumerator DoCreditsStuff() {
            foreach(var pane in creditsPanes) {
                yield return LeanTween.alphaCanvas(pane, 1f, 2f).GetEnumerator();
                yield return new WaitForSeconds(2f);
                yield return LeanTween.alphaCanvas(pane, 0f, 2f).GetEnumerator();
            }
        }
    }
}
