/*
 * Drives an Animation component from a video's clock. The default clip plays at speed 0, and its
 * time is set to the video's time every frame, so the animation advances only as the video does.
 */
using UnityEngine;

namespace NorlaNia
{
    /// <summary>
    /// Plays the animation over the video time.
    /// </summary>
    [RequireComponent(typeof(Animation))]
    [RequireComponent(typeof(VideoSprite.VideoSpriteBehaviour))]
    public class VideoSyncdAnimation : MonoBehaviour
    {
        private VideoSprite.VideoSpriteBehaviour video;
        /// <summary>
        /// Components are fetched lazily and then cached.
        /// </summary>
        VideoSprite.VideoSpriteBehaviour Video { get { return video ? video : video = GetComponent<VideoSprite.VideoSpriteBehaviour>(); } }

        private new Animation animation;
        Animation Animation { get { return animation ? animation : animation = GetComponent<Animation>(); } }
        AnimationClip DefaultClip { get { return Animation.clip; } }
        AnimationState DefaultState { get { return DefaultClip ? Animation[DefaultClip.name] : null; } }

        protected void Start ()
        {
            // Without a default clip, the component turns itself off in play mode; in the editor
            // it stays enabled.
            if (!DefaultClip && Application.isPlaying)
                enabled = false;
        }

        protected void OnEnable ()
        {
            if (!DefaultClip) return;
            DefaultState.speed = 0;
            Animation.Play();
        }

        protected void Update ()
        {
            // Negative video times are ignored, leaving the animation where it was.
            if (Video && Video.TimeSeconds >= 0) DefaultState.time = (float)Video.TimeSeconds;
        }
    }
}
