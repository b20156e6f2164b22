/*
 * Menu dialog on top of Fungus's MenuDialog that fills reusable cached buttons with options and
 * records each one as a payload. Each AddOption restarts WaitForFinalButton, and only when that
 * coroutine finishes does the CanvasGroup accept input and the default selection turn on. The
 * first click wins: it stops this component's coroutines, clears the dialog and runs the target
 * block on its flowchart. LivePayloads can be passed back to RestoreFromPayloads, which rebuilds
 * the options by block name after the end of the frame. ClearImmediate resets buttons, listeners,
 * payloads and input flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fungus;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ZalnoFen.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class ZalnoFenMenuDialog<TPayload> : MenuDialog where TPayload : OptionPayload
    {
        /// <summary>
        /// Holds one entry per option added since the last clear, in add order.
        /// </summary>
        protected List<TPayload> livePayloads = new List<TPayload>();
        public IList<TPayload> LivePayloads => livePayloads;
        /// <summary>
        /// Set by the first click so that later clicks do nothing until ClearImmediate resets it.
        /// </summary>
        protected bool buttonClicked;
        /// <summary>
        /// Its blocksRaycasts and interactable flags gate all input to the dialog.
        /// </summary>
        protected CanvasGroup myGroup;

        [SerializeField]
        protected string autoSaveName = "auto_choice";

        [SerializeField]
        protected bool selectCausesSave;

        [SerializeField]
        protected SelectOnEnable defaultSelected;

        /// <summary>
        /// Set during DeferredRestore and set back to false by WaitForFinalButton.
        /// </summary>
        public bool SuppressSave { get; set; }
        public bool SelectCausesSave
        {
            get => selectCausesSave;
            set => selectCausesSave = value;
        }

        protected bool lastButtonAdded = false;
        /// <summary>
        /// Handle to the pending WaitForFinalButton, so that the next AddOption can stop it before
        /// starting another.
        /// </summary>
        protected Coroutine waitContinuation;
        public bool SuppressAnimations { get; set; }
        protected int addedCount;

        /// <summary>
        /// Input and the default selection start off and stay off until WaitForFinalButton opens
        /// them.
        /// </summary>
        protected override void Awake()
        {
            if (defaultSelected)
            {
                defaultSelected.enabled = false;
            }
            SuppressAnimations = false;
            myGroup = GetComponent<CanvasGroup>();
            myGroup.blocksRaycasts = false;
            myGroup.interactable = false;

            buttonClicked = false;
            base.Awake();
        }

        /// <summary>
        /// Delayed restore from payloads that's protected against clears.
        /// </summary>
        public virtual void RestoreFromPayloads(IList<TPayload> payloads)
        {
            StartCoroutine(DeferredRestore(payloads));
        }

        protected virtual IEnumerator AnimateButtonEntry(Button button, int buttonNumber)
        {
            yield break;
        }

        /// <summary>
        /// The flag is set inside the loop, so the body runs only once and the coroutine waits four
        /// frames in total. Any AddOption during that time stops it and starts a fresh one.
        /// </summary>
        protected virtual IEnumerator WaitForFinalButton()
        {
            do
            {
                yield return null;
                yield return null;
                lastButtonAdded = true;
                yield return null;
                yield return null;
            } while (!lastButtonAdded);

            if (defaultSelected)
            {
                defaultSelected.enabled = true;
            }
            Debug.Log("Last button added! Final count: " + addedCount);
            // For example, if three options arrive on consecutive frames, the waits for the first
            // two are stopped, and input opens four frames after the third.
            myGroup.blocksRaycasts = true;
            myGroup.interactable = true;

            // This runs frames after DeferredRestore has put back its saved value, so it clears
            // the flag in either case.
            SuppressSave = false;
            waitContinuation = null;
        }
        
        /// <summary>
        /// Clears the selection first so that a button about to be hidden does not keep focus.
        /// </summary>
        protected virtual IEnumerator OnButtonClicked(Block block)
        {
            EventSystem.current.SetSelectedGameObject(null);

            if (SuppressAnimations)
            {
                ClearImmediate();
            }
            else
            {
                yield return ClearAnimated();
            }

            if (block != null)
            {
                var flowchart = block.GetFlowchart();
                gameObject.SetActive(false);
                // CallBlock is started on the flowchart rather than on this component, so it is
                // not tied to the dialog that was just deactivated.
                yield return flowchart.StartCoroutine(CallBlock(block));
            }
        }
        
        protected virtual Button AddOptionInternal(string text, bool interactable, Block targetBlock)
        {
            // Reuses the first inactive cached button, so options fill the slots in order.
            for (var i = 0; i < cachedButtons.Length; i++)
            {
                var button = cachedButtons[i];
                if (!button.gameObject.activeSelf)
                {
                    button.gameObject.SetActive(true);
                    button.interactable = interactable;
                    // Takes focus only if the selection is not already on one of this dialog's
                    // buttons. A null selection counts as not owned, so the first interactable
                    // option gets focus and later ones do not take it.
                    if (interactable
                        && autoSelectFirstButton)
                    {
                        var buttons = cachedButtons.Select(x => x.gameObject).ToArray();
                        var isOwnButton = buttons
                            .Contains(EventSystem.current.currentSelectedGameObject);
                        if (!isOwnButton)
                        {
                            EventSystem.current.SetSelectedGameObject(button.gameObject);
                        }
                    }

                    var buttonText = button.GetComponentInChildren<Text>();
                    if (buttonText != null)
                    {
                        buttonText.text = text;
                    }

                    // A listener is added on each use, and ClearButtonHandlers removes it.
                    // Otherwise a reused button would also fire the targets of earlier menus.
                    button.onClick.AddListener(delegate {
                        if (buttonClicked)
                        {
                            return;
                        }

                        buttonClicked = true;
                        // Also cancels a pending WaitForFinalButton or DeferredRestore on this
                        // component.
                        StopAllCoroutines();
                        StartCoroutine(OnButtonClicked(targetBlock));
                    });

                    // idx is the cached button slot. The target is stored by name, and is null
                    // when there is no block.
                    livePayloads.Add(GetPayload(i, text, interactable, targetBlock != null ? targetBlock.BlockName : null));
                    addedCount++;
                    
                    return button;
                }
            }

            // Reached only when every cached button is already active, so the option is dropped
            // and AddOption returns false.
            return null;
        }

        /// <summary>
        /// Fungus's Menu command adds each option here. Every add restarts WaitForFinalButton, so
        /// input opens a few frames after the last option.
        /// </summary>
        public override bool AddOption(string text, bool interactable, bool hideOption, Block targetBlock)
        {
            // Returns before the wait is restarted, so hidden options do not delay input.
            if (hideOption)
            {
                return false;
            }
            if (waitContinuation != null)
            {
                StopCoroutine(waitContinuation);
            }
            waitContinuation = StartCoroutine(WaitForFinalButton());
            return AddOptionInternal(text, interactable, targetBlock) != null;
        }

        protected virtual TPayload GetPayload(int idx, string text, bool interactable, string targetBlockName)
        {
            return (TPayload) new OptionPayload(idx, text, interactable, targetBlockName);
        }

        /// <summary>
        /// Ignores SuppressAnimations and always clears at once.
        /// </summary>
        public override void Clear()
        {
            ClearImmediate();
        }

        protected virtual IEnumerator ClearAnimated()
        {
            ClearImmediate();
            yield break;
        }

        /// <summary>
        /// Leaves the dialog empty and closed to input, with buttonClicked reset so that the next
        /// menu's first click is handled.
        /// </summary>
        protected virtual void ClearImmediate()
        {
            if (defaultSelected)
            {
                defaultSelected.enabled = false;
            }
            
            ClearButtonHandlers();
            DisableButtons();
            
            // Without includeInactive this finds only an active slider, and only the first one is
            // hidden.
            var slider = GetComponentInChildren<Slider>();
            if (slider != null)
            {
                slider.gameObject.SetActive(false);
            }

            addedCount = 0;
            myGroup.blocksRaycasts = false;
            myGroup.interactable = false;
            buttonClicked = false;
            
            ClearPayloads();
        }

        protected virtual void CancelRunningAnimations()
        {
        }

        protected virtual void DisableButtons()
        {
            foreach (Button button in cachedButtons)
            {
                button.gameObject.SetActive(false);
            }
        }

        protected virtual void ClearButtonHandlers()
        {
            foreach (Button button in cachedButtons)
            {
                button.onClick.RemoveAllListeners();
            }
        }

        protected virtual void ClearPayloads()
        {
            livePayloads.Clear();
        }

        protected virtual void AnimationsComplete()
        {
        }

        /// <summary>
        /// Searches for any Flowchart in the scene instead of the original block owner, and that
        /// Flowchart must contain every target block name.
        /// </summary>
        protected virtual IEnumerator DeferredRestore(IList<TPayload> payloads)
        {
            yield return new WaitForEndOfFrame();

            var flowchart = GameObject.FindObjectOfType<Flowchart>();
            if (flowchart == null)
            {
                Debug.LogError("Couldn't thaw MenuDialog as no Flowchart was present?!");
                yield break;
            }

            // Clears first so that the restored options fill the slots from the start, whatever
            // their stored idx.
            ClearImmediate();
            SuppressAnimations = true;
            // Keeps the caller's SuppressSave so that it can be put back once the adds finish.
            var oldSupress = SuppressSave;
            SuppressSave = true;
            
            for (int i = 0; i < payloads.Count; i++)
            {
                var payload = payloads[i];
                var block = flowchart.FindBlock(payload.targetBlockName);
                if (block != null)
                {
                    // Each add restarts WaitForFinalButton, so input opens four frames after the
                    // last restored option.
                    AddOption(payload.text, payload.interactable, false, block);
                }
                else
                {
                    // An unresolved name is skipped, so the restored menu can have fewer options
                    // than the payload list.
                    Debug.LogError("Couldn't resolve Block with name " + payload.targetBlockName);
                }
            }

            SuppressSave = oldSupress;
            SuppressAnimations = false;
            yield break;
        }
    }

    /// <summary>
    /// The public fields let Unity's serializer store a payload and read it back for
    /// RestoreFromPayloads.
    /// </summary>
    [Serializable]
    public class OptionPayload
    {
        /// <summary>
        /// This is the button slot at add time. DeferredRestore does not read it.
        /// </summary>
        public int idx;
        public string text;
        public bool interactable;
        public string targetBlockName;

        public OptionPayload(int idx, string text, bool interactable, string targetBlockName)
        {
            this.idx = idx;
            this.text = text;
            this.interactable = interactable;
            this.targetBlockName = targetBlockName;
        }
    }
}
