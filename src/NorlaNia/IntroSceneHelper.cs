/*
 * Drives the intro's cut from the interior to the fake exterior. DoCutFromIntroToFakeExterior and
 * ForceJumpToMaria only hand off to Fungus and the postcard view; the coroutine CutToFakeExt does
 * the work. When animated, it fades a black curtain in, swaps the roots, fades back out, plays the
 * logo video to its end, fades the logo, and pans the exterior root from CamMoveStartY to
 * CamMoveEndY. Both paths end in the same final state and then save the scene if needed.
 */
using System.Collections;
using Fungus;
using ZalnoFen;
using UnityEngine;
using UnityEngine.Serialization;




namespace NorlaNia
{
    public class IntroSceneHelper : MonoBehaviour
    {
        #region Serialized Fields
        [SerializeField]
        private SpriteRenderer spriteCurtain;

        [SerializeField]
        GameObject backButtonRoot;

        [SerializeField]
        GameObject clockButtonRoot;

        [SerializeField]
        GameObject intRoot;

        [SerializeField]
        GameObject extRoot;

        [SerializeField]
        Flowchart flowchart;

        [SerializeField]
        Collider2D mickeyCollider;

        [SerializeField]
        GameObject fakeExteriorClickPan;

        [SerializeField]
        [FormerlySerializedAs("videoSprite")]
        VideoSprite.VideoSpriteBehaviour logoVideo;
        #endregion

        /// <summary>
        /// The exterior root's local Y at the start and end of the pan; the animated path moves it
        /// 6.3 units over four seconds.
        /// </summary>
        private const float CamMoveStartY = -9.87f;
        private const float CamMoveEndY = -3.57f;

        public void DoCutFromIntroToFakeExterior()
        {
            this.flowchart.ExecuteBlock("Playthru1CutToExt");
        }

        public void ForceJumpToMaria()
        {
            PostcardBehaviour.Instance.ShowWithFungusCallback("FamilyTree", flowchart, "PlayMaria", "");
        }

        public IEnumerator CutToFakeExt(bool animate)
        {
            // Both buttons are hidden during the cut, and only the clock button is shown again at
            // the end.
            this.backButtonRoot.SetActive(false);
            this.clockButtonRoot.SetActive(false);
            if (animate)
            {
                yield return LeanTween.value(0f, 1f, 0.5f).setOnUpdate(delegate (float f)
                {
                    this.spriteCurtain.color = new Color(0f, 0f, 0f, f);
                }).GetEnumerator();
                this.intRoot.SetActive(false);
                // Placed at the pan's start while the screen is black, so the exterior appears
                // already in position.
                this.ExtY = IntroSceneHelper.CamMoveStartY;
                yield return new WaitForSeconds(0.5f);
                this.extRoot.SetActive(true);
                // A zero-duration move that sets the logo's local Y to 10 at once.
                this.logoVideo.transform.LeanMoveLocalY(10f, 0f);
                yield return LeanTween.value(1f, 0f, 0.5f).setOnUpdate(delegate (float f)
                {
                    this.spriteCurtain.color = new Color(0f, 0f, 0f, f);
                }).GetEnumerator();
                yield return new WaitForSeconds(0.5f);
                this.logoVideo.Play();
                // Waits until the video is prepared and no longer playing, so it moves on neither
                // before playback starts nor partway through.
                while (!this.logoVideo.Prepared || this.logoVideo.Playing)
                {
                    yield return null;
                }
                yield return new WaitForSeconds(2f);
                // Not yielded: the logo fade starts after 0.5 seconds and overlaps the pan below.
                LeanTween.value(1f, 0f, 0.5f).setDelay(0.5f).setOnUpdate(delegate (float f)
                {
                    this.logoVideo.Color = new Color(1f, 1f, 1f, f);
                });
                yield return LeanTween.value(IntroSceneHelper.CamMoveStartY, IntroSceneHelper.CamMoveEndY, 4f).setOnUpdate(delegate (float f)
                {
                    this.ExtY = f;
                }).setEase(LeanTweenType.easeInOutQuad).GetEnumerator();
            }
            // Runs on both paths. After the animation it repeats the end state; without animation
            // it jumps straight to it.
            this.intRoot.SetActive(false);
            this.extRoot.SetActive(true);
            this.ExtY = IntroSceneHelper.CamMoveEndY;
            // The collider and click pan are enabled only after the cut, so the exterior cannot be
            // clicked mid-transition.
            this.mickeyCollider.enabled = true;
            this.clockButtonRoot.SetActive(true);
            this.fakeExteriorClickPan.SetActive(true);
            NorlaNiaGameScene.Instance.SerializeIfNeeded();
            yield break;
        }

        /// <summary>
        /// Reads and writes only the Y of the exterior root's local position, keeping X and Z.
        /// </summary>
        private float ExtY
        {
            get
            {
                return this.extRoot.transform.localPosition.y;
            }
            set
            {
                Vector3 vector = this.extRoot.transform.localPosition;
                vector.y = value;
                this.extRoot.transform.localPosition = vector;
            }
        }
    }
}
