/*
 * Scrolls a strip leftward in repeating loops for the safe code intro and outro. DoLoops speeds
 * the strip up and, while KeepLooping holds, wraps it from a far point back to a near point. Once
 * KeepLooping is cleared, the strip runs on to a target and slows as it nears it. Animating is
 * true for the whole run, which lets WaitForAnimationComplete wait on it.
 */
using System.Collections;
using UnityEngine;

namespace NorlaNia
{
    public class SafeCodeHelper : MonoBehaviour
    {
        public const float LoopPoint = -17.8f;
        public const float SlowLimit = 4.45f;
        public const float SafeMoveLimit = -21.47f;

        public const float HalfLoopPoint = -8.9f;
        public const float FullLoopSeconds = 6f;
        /// <summary>
        /// Equals LoopPoint / FullLoopSeconds: -17.8 / 6 is about -2.967.
        /// </summary>
        public const float UnitsPerSecond = -2.9666665f;

        [SerializeField]
        private SafeCodeInput input = null;
        [SerializeField]
        private Transform scrubRoot = null;
        private float velocityMod = 0f;

        public bool KeepLooping
        {
            get;
            set;
        } = true;
        public bool Animating
        {
            get;
            private set;
        }

        public bool IsAnimating()
        {
            return Animating;
        }
        public void SetKeepLooping(bool value)
        {
            KeepLooping = value;
        }

        public float ScrubRootX
        {
            get
            {
                return scrubRoot.localPosition.x;
            }
            set
            {
                Vector3 final = scrubRoot.localPosition;
                final.x = value;
                scrubRoot.localPosition = final;
            }
        }

        private void Start()
        {
            ScrubRootX = 0f;
        }

        public IEnumerator WaitForAnimationComplete()
        {
            while (Animating)
                yield return null;
        }

        public IEnumerator DoIntroSequenceLoops()
        {
            // The intro loops between 0 and -17.8 and stops at -35.6. The outro starts at -35.6,
            // wraps from -71.2 back to -53.4 and ends at -89.
            return DoLoops(-0, -0, LoopPoint, LoopPoint * 2f);
        }
        public IEnumerator DoOutroSequenceLoops()
        {
            return DoLoops(LoopPoint * 2f, LoopPoint * 3, LoopPoint * 4f, LoopPoint * 5f);
        }

        private IEnumerator DoLoops(float startLoopPoint, float nearLoopPoint, float farLoopPoint, float targetX)
        {
            Animating = true;
            ScrubRootX = startLoopPoint;
            while (KeepLooping)
            {
                while (ScrubRootX > farLoopPoint)
                {
                    yield return null;
                    // Speed rises by 0.01 per frame up to 1, so from rest it reaches full speed
                    // after 100 frames. velocityMod is a field, so its value carries over between
                    // calls.
                    velocityMod = Mathf.Clamp01(velocityMod + 0.01f);
                    LeanTween.update();
                    ScrubRootX += velocityMod * UnitsPerSecond * LeanTween.dtTwelveFps;
                }
                // Wrapping keeps the overshoot. At x = -17.85, with far at -17.8 and near at 0,
                // units is -0.05 and x becomes -0.05.
                float units = ScrubRootX - farLoopPoint;
                ScrubRootX = nearLoopPoint + units;
            }
            while (ScrubRootX > farLoopPoint)
            {
                yield return null;
                LeanTween.update();
                ScrubRootX += velocityMod * UnitsPerSecond * LeanTween.dtTwelveFps;
            }
            while (ScrubRootX > targetX)
            {
                yield return null;
                // Within 4.45 of the target, the speed drops by 0.005 per frame but stays at 0.2
                // or above, so the strip still reaches the target.
                if (Mathf.Abs(ScrubRootX - targetX) < SlowLimit)
                    velocityMod = Mathf.Clamp(velocityMod - 0.005f, 0.2f, 1f);
                LeanTween.update();
                ScrubRootX += velocityMod * UnitsPerSecond * LeanTween.dtTwelveFps;
            }
            // Reset so that the next call loops again until KeepLooping is cleared.
            KeepLooping = true;
            Animating = false;
        }

        public void OpenWebBrowser()
        {
            Application.OpenURL("http://www.swamp-game.example");
		}
	}
}
