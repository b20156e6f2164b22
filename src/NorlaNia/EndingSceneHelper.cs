/*
 * Runs the ending screen: a white flash captures a screenshot, a next button fades in after a
 * delay, and pressing it fades to black and loads the main menu, the credits or a video takeover.
 * PortraitAllDoneClicked and SelfieAllDone each start one coroutine. The flash must run first,
 * because only RunSelfieFlash makes the next button interactable. The Force methods write
 * playthrough and portrait data, refresh every EndingCharacter and start the flash with
 * forceDoEnding set. TrueEndTex is static, so the captured texture outlives this component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZalnoFen;
using ZalnoFen.Audio;
using NaughtyAttributes;
using ZalnoFen.CharacterCreation;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia
{
    public class EndingSceneHelper : MonoBehaviour
    {
        [SerializeField] ConductorProxyPlug bgmConductor;
        [SerializeField] NorlaNiaDataStore dataStore;

        [SerializeField] CanvasGroup characterCreatorButtonRoot, nextButtonRoot;
        [SerializeField] Image flashImage;

        [SerializeField] GameObject wallpaperRoot;
        [SerializeField] GameObject congratsBorderRoot, familyBorderRoot;
        [SerializeField] GameObject youRoot, familyRoot;
        [SerializeField] GameVideoPlayer videoPlayer;

        /// <summary>
        /// Start shows these only in debug builds.
        /// </summary>
        [SerializeField] GameObject[] debugRoots = new GameObject[0];

        [BoxGroup("TrueEnd")]
        [SerializeField] RenderTexture trueEndRenderTexture;

        [BoxGroup("TrueEnd")]
        [SerializeField] GameObject trueEndFrame;

        [BoxGroup("TrueEnd")]
        [SerializeField] GameObject trueEndBackground;

        RenderTexture dynamicTexShadow;
        /// <summary>
        /// Built once from trueEndRenderTexture on the first flash and reused afterwards, so each
        /// later capture overwrites the same texture instead of allocating a new one.
        /// </summary>
        public static RenderTexture TrueEndTex { get; private set; }
        [SerializeField] EndingCharacter[] allCharacters = new EndingCharacter[0];
        /// <summary>
        /// Set only by the Force methods; it makes RunDismissToWhatever pick an ending even when
        /// there is no previous scene data.
        /// </summary>
        bool forceDoEnding;

        protected void Start()
        {
            foreach (var debugRoot in debugRoots)
            {
                debugRoot.SetActive(Debug.isDebugBuild);
            }
            // Brings each EndingCharacter in line with the data store before anything is shown.
            RefreshAllCharacterStates();
        }

        public void ReturnToMainMenu()
        {
            NorlaNiaStateMachine.Instance.MainMenuState.GameOver();
        }

        void RefreshAllCharacterStates()
        {
            foreach (var character in allCharacters)
            {
                character.RefreshState();
            }
        }

        /// <summary>
        /// Sets playthrough 1, locks TheKnife's portrait and refreshes the characters before the
        /// flash, so the capture reflects the forced data.
        /// </summary>
        public void ForcePlayThru1End()
        {
            forceDoEnding = true;
            dataStore.SetPlaythrough(1);
            dataStore.DebugMarkPortraitLocked(CollectibleCharacter.TheKnife);
            RefreshAllCharacterStates();
            PortraitAllDoneClicked();
        }
        /// <summary>
        /// Same as the playthrough 1 shortcut, but with playthrough 2, so dismissing plays the
        /// video first.
        /// </summary>
        public void ForcePlayThru2End()
        {
            forceDoEnding = true;
            dataStore.SetPlaythrough(2);
            dataStore.DebugMarkPortraitLocked(CollectibleCharacter.TheKnife);
            RefreshAllCharacterStates();
            PortraitAllDoneClicked();
        }

        public void ForceTrueEnding()
        {
            forceDoEnding = true;
            dataStore.SetPlaythrough(3);
            MarkAllFamilyUnlocked();
            RefreshAllCharacterStates();
            PortraitAllDoneClicked();
        }

        public void MarkAllFamilyUnlocked()
        {
            // Enum.GetValues covers every declared CollectibleCharacter, so new enum members are
            // included without changes here.
            foreach (CollectibleCharacter character in Enum.GetValues(typeof(CollectibleCharacter)))
            {
                dataStore.MarkPortraitUnlocked(character);
            }
        }

        public void PortraitAllDoneClicked()
        {
            StartCoroutine(RunSelfieFlash());
        }

        public void SelfieAllDone()
        {
            StartCoroutine(RunDismissToWhatever());
        }

        public void EndMazeVidPlaying()
        {
            bgmConductor.Conductor.TransitionTo("BirthdaySongAndMazeEnd");
        }

        IEnumerator RunSelfieFlash()
        {
            // Read before the borders change, because it picks which border shows once the flash
            // clears.
            var allFam = dataStore.AllFamilyUnlocked();
            congratsBorderRoot.SetActive(false);
            familyBorderRoot.SetActive(false);

            characterCreatorButtonRoot.interactable = false;
            // Starts as transparent white, so the 0.1-second tween fades it to opaque white.
            flashImage.color = new Color(1, 1, 1, 0);
            flashImage.gameObject.SetActive(true);
            // Yielding the tween's enumerator waits for the fade to finish, so the capture happens
            // behind a fully white screen.
            yield return LeanTween.color(flashImage.rectTransform, Color.white, 0.1f).GetEnumerator();

            if (!TrueEndTex)
                TrueEndTex = new RenderTexture(trueEndRenderTexture);
            dynamicTexShadow = TrueEndTex;

            // The true-end background and frame are on only for the capture, so they end up in
            // TrueEndTex while the flash covers them on screen.
            trueEndBackground.SetActive(true);
            trueEndFrame.SetActive(true);
            NorlaNiaGameCamera.Instance.ScreenShotInto(TrueEndTex, false, true);
            trueEndBackground.SetActive(false);
            trueEndFrame.SetActive(false);

            congratsBorderRoot.SetActive(!allFam);
            familyBorderRoot.SetActive(allFam);
            characterCreatorButtonRoot.gameObject.SetActive(false);
            wallpaperRoot.SetActive(false);

            yield return LeanTween.color(flashImage.rectTransform, new Color(1, 1, 1, 0), 0.66f).GetEnumerator();
            flashImage.gameObject.SetActive(false);

            // The next button unlocks ten seconds after the flash. It blocks raycasts before its
            // fade, but it accepts presses only once fully visible.
            yield return new WaitForSeconds(10);
            nextButtonRoot.blocksRaycasts = true;
            yield return LeanTween.alphaCanvas(nextButtonRoot, 1, 0.333f).GetEnumerator();
            nextButtonRoot.interactable = true;
        }

        IEnumerator RunDismissToWhatever()
        {
            var playthru = dataStore.GetPlaythrough();
            var allUnlocked = dataStore.AllFamilyUnlocked();
            // Only playthroughs above 1 reach the video, so it is prepared while the screen fades.
            if (playthru > 1)
                videoPlayer.Prepare();
            // Stops a second press from starting another dismiss.
            nextButtonRoot.interactable = false;

            flashImage.gameObject.SetActive(false);
            // The overlay is now black and a raycast target, so it swallows input while the music
            // stops and the screen fades over 1 second.
            flashImage.raycastTarget = true;
            flashImage.color = new Color(0, 0, 0, 0);
            flashImage.gameObject.SetActive(true);
            bgmConductor.Conductor.StopAll(1);
            yield return LeanTween.color(flashImage.rectTransform, new Color(0, 0, 0, 1), 1f).GetEnumerator();

            familyRoot.SetActive(false);
            youRoot.SetActive(false);

            // Routing: with no previous scene data and no forced ending, it goes to the main menu.
            // Otherwise playthrough 1 goes to Ending-Credits. Any other playthrough plays the
            // video, then goes to Ending-Credits if a portrait is still locked, or to
            // Ending-VideoTakeover if all are unlocked.
            if(!forceDoEnding && NorlaNiaStateMachine.Instance.LoadingState.PreviousSceneData == null){
                NorlaNiaStateMachine.Instance.LoadingState.TransitionThroughAndUnload(NorlaNiaStateMachine.Instance.MainMenuState, false);
            } else if (playthru == 1)
            {
                NorlaNiaStateMachine.Instance.LoadingState.TransitionToGameScene("Ending-Credits", false);
            }
            else
            {
                // Waits until the video has played and been dismissed before loading the next
                // scene.
                yield return StartCoroutine(videoPlayer.ShowPlayDismiss(true, false));
                if (!allUnlocked)
                {
                    NorlaNiaStateMachine.Instance.LoadingState.TransitionToGameScene("Ending-Credits", false);
                }
                else
                {
                    NorlaNiaStateMachine.Instance.LoadingState.TransitionToGameScene("Ending-VideoTakeover", false);
                }
            }
        }
    }
}
