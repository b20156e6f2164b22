/*
 * Runs a postcard overlay through an Animator. The show methods resolve SceneData for a scene, set
 * the card sprites, Mode and the stored Fungus flowchart and block names, then fire PlayPrompt,
 * YouLose or YouWin. The button handlers then do one of two things: fire a further trigger, or
 * start a coroutine that waits for the animator to get back to Wait before running a stored Fungus
 * block or reloading a scene. LateUpdate watches for the HoldBlur and SpecialGameExitDone states
 * and starts a scene change once, guarded by firedLoad. Every show method refuses to run while
 * Visible.
 */
using System;
using System.Collections;
using Fungus;
using NaughtyAttributes;
using ZalnoFen;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace NorlaNia {
    /// <summary>
    /// Runs in the editor as well, which is why LateUpdate returns early unless
    /// Application.isPlaying.
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(Animator))]
    public class PostcardBehaviour : MonoBehaviour {
        /// <summary>
        /// NONE is the default before any show; both Show methods set Play, and the lost and won
        /// callbacks set Lose and Win.
        /// </summary>
        public enum PostcardMode { NONE, Play, Win, Lose }

        private static readonly int SpecialGameHash = Animator.StringToHash("SpecialGame");
        /// <summary>
        /// Not read in this class; win and pass go through NorlaNiaDataStore.Instance instead.
        /// </summary>
        [SerializeField] private NorlaNiaDataStore dataStore;
        [SerializeField] private Image shadowImage;
        [SerializeField] private Image postcardImage;
        [SerializeField, FormerlySerializedAs("medallionImage")] private Image medalImage;
        [SerializeField, FormerlySerializedAs("leftButton")] private Button playButton;
        [SerializeField, FormerlySerializedAs("rightButton")] private Button passButton;
        [SerializeField] private Button winNextButton;
        [SerializeField] private Button lossPassButton;
        [SerializeField] private Button lossRetryButton;
        /// <summary>
        /// Current blur size, pushed to the backing material's _Size by ApplyFakeBlur and tweened
        /// toward 0 by DropBlurForGame.
        /// </summary>
        [SerializeField] private float blurIntensity;

        [BoxGroup("Sounds"), SerializeField] private AudioSource audioSource;
        [BoxGroup("Sounds"), SerializeField] private AudioClip winSFX;
        [BoxGroup("Sounds"), SerializeField] private AudioClip loseSFX;
        [BoxGroup("Sounds"), SerializeField] private AudioClip cardAppearSFX;
        [BoxGroup("Sounds"), SerializeField] private AudioClip cardFlipSFX;
        [BoxGroup("Sounds"), SerializeField] private AudioClip cardDismissSFX;
        [BoxGroup("Sounds"), SerializeField] private AudioClip curtainCloseSFX;
        [BoxGroup("Sounds"), SerializeField] private AudioClip curtainOpenFX;

        /// <summary>
        /// Assigned in Awake, so the last PostcardBehaviour to wake is the one other code reaches.
        /// </summary>
        public static PostcardBehaviour Instance { get; private set; }
        public PostcardMode Mode { get; private set; }
        private static readonly int sizePropertyId = Shader.PropertyToID("_Size");

        /// <summary>
        /// SceneData for the card on show, set by ReadyForScene. It is cleared when resolving fails
        /// and after DismissIntoFungus finishes. RotateHalfway, RestoreShadow and LateUpdate read
        /// its fields.
        /// </summary>
        private SceneData liveData;
        private RawImage backingImage;
        private Animator animator;
        /// <summary>
        /// True while DismissIntoFungus is waiting for the animator to close the card.
        /// </summary>
        private bool dismissing;

        private bool postRotation;
        /// <summary>
        /// Stored by the show and callback methods; used after dismissal to choose which block to
        /// run on which flowchart.
        /// </summary>
        private Flowchart returnFlowchart;
        private string rejectBlockName;
        private string acceptBlockName;
        private float normalizedTimeShadow;

        /// <summary>
        /// Backed by the animator's bool parameter instead of a field, so the value lives in the
        /// Animator itself.
        /// </summary>
        private bool SpecialGame {
            get => animator.GetBool(SpecialGameHash);
            set => animator.SetBool(SpecialGameHash, value);
        }


        public void CueWinSFX()
        {
            audioSource.PlayOneShot(winSFX);
        }

        public void CueLoseSFX()
        {
            audioSource.PlayOneShot(loseSFX);
        }

        public void CueCardAppearSFX()
        {
            audioSource.PlayOneShot(cardAppearSFX);
        }

        public void CueCardFlipSFX()
        {
            audioSource.PlayOneShot(cardFlipSFX);
        }

        public void CueCardDismissSFX()
        {
            audioSource.PlayOneShot(cardDismissSFX);
        }

        public void CueCurtainCloseSFX()
        {
            audioSource.PlayOneShot(curtainCloseSFX);
        }

        public void CueCurtainOpenSFX()
        {
            audioSource.PlayOneShot(curtainOpenFX);
        }


        /// <summary>
        /// The card counts as visible in any layer-0 state other than Wait, including its open and
        /// close transitions.
        /// </summary>
        public bool Visible => !animator.GetCurrentAnimatorStateInfo(0).IsName("Wait");

        public float BlurIntensity {
            get => blurIntensity;
            set => blurIntensity = value;
        }

        /// <summary>
        /// Color is a struct, so the alpha has to be changed on a copy that is then assigned back.
        /// </summary>
        private float BackingAlpha {
            get => backingImage.color.a;
            set {
                var tempColor = backingImage.color;
                tempColor.a = value;
                backingImage.color = tempColor;
            }
        }


        /// <summary>
        /// Caches the RawImage and Animator on this GameObject; the methods below use them without
        /// null checks.
        /// </summary>
        protected void Awake() {
            Instance = this;
            backingImage = GetComponent<RawImage>();
            animator = GetComponent<Animator>();
        }

        protected void Start() {
        }

        public TerminableYieldInstruction DropBlurForGame() {
            return DropBlurForGame(.5f);
        }

        /// <summary>
        /// Tweens BlurIntensity from its current value down to 0 and reapplies the material on each
        /// step. For example, from 4 over 0.5s it reaches 2 about halfway. The LeanTween is wrapped
        /// so callers can yield on it.
        /// </summary>
        public TerminableYieldInstruction DropBlurForGame(float time) {
            return new LeanTweenYieldInstruction(LeanTween.value(gameObject, v => { BlurIntensity = v; ApplyFakeBlur(); }, BlurIntensity, 0f, time));
        }

        /// <summary>
        /// A click on the backing counts as Play only while the card is in the Rotate state.
        /// </summary>
        public void BackingClicked() {
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("Rotate")) {
                PlayClicked();
            }
        }

        private void ApplyFakeBlur() {
            backingImage.material.SetFloat(sizePropertyId, blurIntensity);
        }


        /// <summary>
        /// Polls the animator state each frame. firedLoad stops a state that lasts many frames from
        /// starting more than one scene change.
        /// </summary>
        protected void LateUpdate() {
            if (!Application.isPlaying || !animator.isActiveAndEnabled) {
                return;
            }

            var stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            if (stateInfo.IsName("HoldBlur") && !firedLoad) {
                firedLoad = true;
                NorlaNiaGameScene.Instance.DoSoftSceneChange(liveData.sceneName, false);
            }

            if (stateInfo.IsName("SpecialGameExitDone") && !firedLoad) {
                Debug.Log("Got special game exit done!");
                firedLoad = true;
                // Scenes listed in DontUseTrollyForSpecial get a soft scene change; the rest go
                // through the state machine's long travel.
                if (NorlaNiaGameScene.DontUseTrollyForSpecial.Contains(NorlaNiaGameScene.Instance.gameObject.scene.name)) {
                    NorlaNiaGameScene.Instance.DoSoftSceneChange(liveData.sceneName, false);
                }
                else {
                    NorlaNiaStateMachine.Instance.DoLongTravelScene(liveData.sceneName, true);
                }
            }
        }

        private bool firedLoad;

        public void LoseRetryClicked() {
            Debug.Log("LoseRetryClicked");
            StartCoroutine(
                DismissIntoRetry()
            );
        }

        /// <summary>
        /// Fires Play, waits for the animator to reach LossReplayReady, then transitions to this
        /// component's own scene.
        /// </summary>
        private IEnumerator DismissIntoRetry() {
            animator.SetTrigger("Play");
            while (!animator.GetCurrentAnimatorStateInfo(0).IsName("LossReplayReady")) {
                yield return null;
            }

            NorlaNiaStateMachine.Instance.TransitionToScene(gameObject.scene.name, true);
        }

        /// <summary>
        /// A pass after a loss marks the game complete but not won. With a reject block the card is
        /// dismissed first and the block runs afterwards; without one control returns to the
        /// containing scene at once.
        /// </summary>
        public void LosePassClicked() {
            Debug.Log("LosePassClicked");
            NorlaNiaDataStore.Instance.MarkGameComplete(NorlaNiaGameScene.Instance.gameObject.scene.name);
            if (!string.IsNullOrEmpty(rejectBlockName)) {
                StartCoroutine(
                    DismissIntoFungus(rejectBlockName)
                );
            }
            else {
                NorlaNiaGameScene.Instance.ReturnToContainingScene();
            }
        }

        /// <summary>
        /// Marks the game both complete and won, then follows the same block-or-return choice as a
        /// pass, using the accept block.
        /// </summary>
        public void WinNextClicked() {
            Debug.Log("WinNextClicked");
            NorlaNiaDataStore.Instance.MarkGameComplete(NorlaNiaGameScene.Instance.gameObject.scene.name);
            NorlaNiaDataStore.Instance.MarkGameWon(NorlaNiaGameScene.Instance.gameObject.scene.name);
            if (!string.IsNullOrEmpty(acceptBlockName)) {
                StartCoroutine(
                    DismissIntoFungus(acceptBlockName)
                );
            }
            else {
                NorlaNiaGameScene.Instance.ReturnToContainingScene();
            }
        }


        public void PlayClicked() {
            animator.SetTrigger("Play");
        }


        /// <summary>
        /// Dismisses into the reject block. If the name is empty the card still closes, but
        /// DismissIntoFungus runs no block.
        /// </summary>
        public void PassClicked() {
            StartCoroutine(
                DismissIntoFungus(rejectBlockName)
            );
        }

        /// <summary>
        /// Swaps the front sprite for the first tutorial sprite, so liveData must be set and
        /// postcardSpriteTutorial must have at least one entry.
        /// </summary>
        public void RotateHalfway() {
            postcardImage.sprite = liveData.postcardSpriteTutorial[0];
        }

        public void RestoreShadow() {
            shadowImage.sprite = liveData.postcardSpriteTutorial[0];
        }

        /// <summary>
        /// Special-game path: the pass button is hidden and no Fungus callbacks are stored. After
        /// Play, the SpecialGameExitDone branch in LateUpdate loads liveData.sceneName.
        /// </summary>
        public void ShowForSpecialGame(string sceneName) {
            if (Visible) {
                Debug.LogWarning("PostcardBehaviour refusing to show when already visible");
                return;
            }

            if (!ReadyForScene(sceneName)) {
                return;
            }

            passButton.gameObject.SetActive(false);


            SpecialGame = true;

            Mode = PostcardMode.Play;

            postcardImage.sprite = liveData.postcardSpriteFront;
            shadowImage.sprite = liveData.postcardSpriteFront;

            animator.SetTrigger("PlayPrompt");
        }


        /// <summary>
        /// Also shows the cursor and stores the flowchart and both block names for the play and
        /// pass buttons.
        /// </summary>
        public void ShowWithFungusCallback(string sceneName, Flowchart source, string acceptBlockName, string rejectBlockName) {
            if (Visible) {
                Debug.LogWarning("PostcardBehaviour refusing to show when already visible");
                return;
            }

            if (!ReadyForScene(sceneName)) {
                return;
            }

            NorlaNiaDataStore.Instance.Save("", null);
            if (CursorManager.Instance) {
                CursorManager.Instance.Visible = true;
            }

            SpecialGame = false;

            returnFlowchart = source;
            this.acceptBlockName = acceptBlockName;
            this.rejectBlockName = rejectBlockName;

            Mode = PostcardMode.Play;

            postcardImage.sprite = liveData.postcardSpriteFront;
            shadowImage.sprite = liveData.postcardSpriteFront;

            animator.SetTrigger("PlayPrompt");
        }

        [Obsolete]
        public void LostWithFungusCallback(Flowchart source, string replayBlockName, string passBlockName) {
            // replayBlockName is ignored; only the pass block is forwarded.
            LostWithFungusCallback(source, passBlockName);
        }

        public void LostWithFungusCallback(Flowchart source, string passBlockName) {
            Debug.Log("LostWithFungusCallback");
            if (Visible) {
                Debug.LogWarning("PostcardBehaviour refusing to show when already visible");
                return;
            }

            if (!ReadyForScene(gameObject.scene.name)) {
                return;
            }

            if (CursorManager.Instance) {
                CursorManager.Instance.Visible = true;
            }

            // The retry button stays active only if it was already active, retries remain, and
            // MinutesUntilNextEvent is at least 30. With 20 minutes left it is hidden, and because
            // activeSelf is part of the test it stays hidden on later losses.
            lossRetryButton.gameObject.SetActive(lossRetryButton.gameObject.activeSelf && NorlaNiaGameScene.RetriesLeft > 0 && (NorlaNiaDataStore.Instance.MinutesUntilNextEvent >= 30));

            SpecialGame = false;

            returnFlowchart = source;
            // Losing only sets the reject block; acceptBlockName keeps whatever an earlier show
            // stored.
            this.rejectBlockName = passBlockName;

            Mode = PostcardMode.Lose;

            postcardImage.sprite = liveData.postcardSpriteFront;
            shadowImage.sprite = liveData.postcardSpriteFront;

            animator.SetTrigger("YouLose");
            Debug.Log("LostWithFungusCallback should be animating about now...");
        }

        public void WonWithFungusCallback(Flowchart source, string nextBlockName) {
            if (Visible) {
                Debug.LogWarning("PostcardBehaviour refusing to show when already visible");
                return;
            }

            if (!ReadyForScene(gameObject.scene.name)) {
                return;
            }

            if (CursorManager.Instance) {
                CursorManager.Instance.Visible = true;
            }

            SpecialGame = false;

            returnFlowchart = source;
            acceptBlockName = nextBlockName;

            Mode = PostcardMode.Win;

            // The medal image is hidden at the start of a win.
            medalImage.enabled = false;

            postcardImage.sprite = liveData.postcardSpriteFront;
            shadowImage.sprite = liveData.postcardSpriteFront;

            animator.SetTrigger("YouWin");
        }

        /// <summary>
        /// Callers check this before changing any of their own state, so a scene without data
        /// leaves the card untouched apart from clearing liveData.
        /// </summary>
        private bool ReadyForScene(string sceneName) {
            var data = GetData(sceneName);
            if (!data) {
                Debug.LogWarning($"PostcardBehaviour refusing to show unresolved scene {sceneName}");
                liveData = null;
                return false;
            }

            liveData = data;
            return true;
        }


        /// <summary>
        /// Fires Pass, yields once, then polls until the animator is back in Wait. It then clears
        /// liveData and runs targetBlock, but only when a flowchart is stored and the name is
        /// non-empty.
        /// </summary>
        private IEnumerator DismissIntoFungus(string targetBlock) {
            animator.SetTrigger("Pass");
            dismissing = true;
            yield return null;
            while (!animator.GetCurrentAnimatorStateInfo(0).IsName("Wait")) {
                yield return null;
            }

            // wait one more frame because the won/lost buttons are technically in this state for still of the 'close' transitions
            yield return null;

            dismissing = false;

            liveData = null;

            if (returnFlowchart && !string.IsNullOrEmpty(targetBlock)) {
                returnFlowchart.ExecuteBlock(targetBlock);
            }
        }

        /// <summary>
        /// SceneData lookup is delegated to the state machine; a falsy result makes ReadyForScene
        /// refuse.
        /// </summary>
        private SceneData GetData(string sceneName) {
            return NorlaNiaStateMachine.Instance.GetSceneData(sceneName);
        }
    }
}
