/*
 * Shows a click-to-play video once per presentation. PresentScreen resets the playing flags,
 * starts preparing the player at time zero and shows only the backing image, then runs the same
 * hint-or-block logic as the base screen. VideoClicked starts DoVideoPlay, which waits for
 * preparation, shows the RawImage while playing, and when playback stops swaps to the done image
 * and marks the video complete.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Fungus;

namespace NorlaNia {
    public class FolderGameVideoScreen : FolderGameScreen
    {
        [SerializeField]
        VideoPlayer videoPlayer;
        [SerializeField]
        RawImage rawImage;
        [SerializeField]
        Image backingImg;
        [SerializeField]
        Image doneImg;

        public bool VideoPlaying { get; protected set; }
        public bool VideoComplete { get; protected set; }

        public void VideoClicked()
        {
            // Both flags block re-entry, so a second click during or after playback does not start
            // another coroutine.
            if (VideoPlaying || VideoComplete)
            {
                return;
            }

            StartCoroutine(DoVideoPlay());
        }

        public IEnumerator DoVideoPlay()
        {
            VideoPlaying = true;
            // Polling each frame covers a click that arrives before Prepare has finished.
            while (!videoPlayer.isPrepared)
            {
                yield return null;
            }
            rawImage.enabled = true;
            videoPlayer.Play();
            while (videoPlayer.isPlaying)
            {
                yield return null;
            }
            rawImage.enabled = false;
            backingImg.enabled = false;
            doneImg.enabled = true;
            VideoComplete = true;
        }

        public override void PresentScreen(bool animate = true)
        {
            VideoComplete = false;
            VideoPlaying = false;

            gameObject.SetActive(true);
            if (VideoComplete)
            {
                rawImage.enabled = false;
                doneImg.enabled = true;
                backingImg.enabled = false;
            }
            else
            {
                videoPlayer.Prepare();
                videoPlayer.time = 0;
                backingImg.enabled = true;
                doneImg.enabled = false;
                rawImage.enabled = false;
            }

            if (FolderGameRoot.HintDontExecute)
            {
                FolderGameRoot.HintDontExecute = false;
                return;
            }

            if (!string.IsNullOrEmpty(AssociatedBlock))
            {
                Flowchart.ExecuteBlock(AssociatedBlock);
            }
        }
    }
}
