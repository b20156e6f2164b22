/*
 * Plays a one-shot incidental animation on click and can also award a puzzle piece. The click is
 * ignored while SomethingIsRunning. Otherwise a video sprite takes priority over an Animator, and
 * playback starts only from a paused video or the "WAIT" state. The sound follows each started
 * animation, either at once or after delayAudioBy seconds.
 */
using System.Collections;
using UnityEngine;
using VideoSprite;
using static UnityEngine.UI.Image;

namespace NorlaNia
{
    public class EnvironmentIncidentalAction: EnvironmentAction
    {
        [SerializeField]
        int puzzlePieceId = -1;

        [SerializeField]
        Animator animator;

        [SerializeField]
        SpriteRenderer spriteRenderer;

        [SerializeField]
        VideoSpriteBehaviour videoSprite;

        [SerializeField]
        AudioSource audioSource;

        [SerializeField]
        float delayAudioBy;

        protected override void Reset()
        {
            base.Reset();
            videoSprite = this.GetComponent<VideoSpriteBehaviour>();
            audioSource = this.GetComponent<AudioSource>();
        }
        /// <summary>
        /// Fills any unset reference from components on the same object and leaves assigned ones
        /// alone.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();
            if (!this.videoSprite)
            {
                this.videoSprite = this.GetComponent<VideoSpriteBehaviour>();
            }
            if (!this.audioSource)
            {
                this.audioSource = this.GetComponent<AudioSource>();
            }
            if (!this.spriteRenderer)
            {
                this.spriteRenderer = this.GetComponent<SpriteRenderer>();
            }
            if (!this.animator)
            {
                this.animator = this.GetComponent<Animator>();
            }
        }

        protected override void OnMouseUpAsButton()
        {
            if (!this.SomethingIsRunning)
            {
                // The piece is awarded on every unblocked click, whether or not the animation
                // restarts.
                if (puzzlePieceId > 0)
                {
                    PuzzleGetSplat.Instance.RunFor(this.transform, this.puzzlePieceId);
                }
                
                if (this.videoSprite != null)
                {
                    // Only a paused video is restarted, so clicks during playback neither replay
                    // it nor repeat the sound.
                    if (this.videoSprite.Paused)
                    {
                        this.videoSprite.Play();
                        this.PlayAudio();
                    }
                }
                else if (this.animator != null)
                {
                    // The trigger and sound fire only while layer 0 is in a state named "WAIT".
                    if (this.animator.GetCurrentAnimatorStateInfo(0).IsName("WAIT"))
                    {
                        this.animator.SetTrigger("Play");
                        this.PlayAudio();
                    }
                }
            }
        }

        void PlayAudio()
        {
            if (this.audioSource)
            {
                // A delay of zero or less plays the sound at once; a delay of 0.5, for example,
                // starts a coroutine that waits half a second first.
                if (this.delayAudioBy > 0f)
                {
                    StartCoroutine(this.PlayWithAudioDelay());
                }
                else
                {
                    this.audioSource.Play();
                }
            }
        }

        IEnumerator PlayWithAudioDelay()
        {
            yield return new WaitForSeconds(this.delayAudioBy);
            this.audioSource.Play();
        }
    }
}
