/*
 * Plays an effect when a puzzle piece is found. RunFor records the piece in the data store and
 * starts a coroutine stored under the piece id. The coroutine places a copy of a template at the
 * collider's screen position, holds it for a second, then moves, shrinks and fades it before
 * destroying it. IsRunningFor is true only while that coroutine is unfinished.
 */
using System.Collections;
using System.Collections.Generic;
using ZalnoFen;
using UnityEngine;

namespace NorlaNia {
    public class PuzzleGetSplat : MonoBehaviour {
        [SerializeField] private NorlaNiaDataStore dataStore;
        [SerializeField] private RectTransform destination;
        [SerializeField] private GameObject splatTemplate;

        private Dictionary<int, Coroutine> runningSplats = new Dictionary<int, Coroutine>();

        public static PuzzleGetSplat Instance { get; private set; }
        protected void Awake() {
            Instance = this;
        }

        public bool IsRunningFor(int id) {
            return runningSplats.ContainsKey(id);
        }
        
        /// <summary>
        /// Returns false for ids of 0 or below and for pieces already found. Because the piece is
        /// marked found before the coroutine starts, a second call with the same id returns false.
        /// </summary>
        public bool RunFor(Transform colliderTransform, int id) {
            if (id <= 0 || dataStore.FoundPuzzlePiece(id)) {
                return false;
            }

            dataStore.MarkFoundPuzzlePiece(id);
            runningSplats[id] = StartCoroutine(RunSplat(colliderTransform, id));
            return true;
        }

        private IEnumerator RunSplat(Transform colliderTransform, int id) {
            // Uses the game camera if one exists and falls back to the UI camera.
            var viewport = (NorlaNiaGameCamera.Instance
                           ? NorlaNiaGameCamera.Instance.Camera
                           : UICameraBehaviour.Instance
                               ? UICameraBehaviour.Instance.Camera
                               : null
                       ).WorldToViewportPoint(colliderTransform.position);

            // Scales the 0 to 1 viewport coordinates by 1920 and 1080; for example, viewport (0.5,
            // 0.25) becomes (960, 270).
            var position = new Vector2(viewport.x * 1920, viewport.y * 1080);

            var instance = Instantiate(splatTemplate, Vector3.zero, Quaternion.identity, transform);
            var instanceTransform = instance.GetComponent<RectTransform>();
            instanceTransform.anchoredPosition = position;

            // Setting anchoredPosition can leave a nonzero local z, so z is reset to keep the
            // splat on the canvas plane.
            var localPosition = instanceTransform.localPosition;
            localPosition.z = 0;
            instanceTransform.localPosition = localPosition;
            instance.SetActive(true);

            yield return new WaitForSeconds(1);

            var rect = destination.rect;
            var moveTween = LeanTween.move(instanceTransform, new Vector2(rect.width / 2, rect.height / 2), 1)
                .setEase(LeanTweenType.easeInOutQuad)
                .setUseTwelveFps(true);

            // Within the 1s move, the splat scales to 0.3 over the last half second and fades to
            // transparent over the final 0.15s, from 0.85s to 1.0s.
            LeanTween.scale(instanceTransform, new Vector3(.3f, .3f, 1), .5f).setDelay(.5f);
            LeanTween.color(instanceTransform, new Color(1,1,1,0), .15f).setDelay(.85f);

            // Waiting on the move tween's enumerator delays the Destroy until the move has
            // finished.
            yield return moveTween.GetEnumerator();


            Destroy(instance);

            runningSplats.Remove(id);
        }
    }
}
