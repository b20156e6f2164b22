/*
 * Drives stack-based navigation between folder-game screens and ties the phone's interactivity to
 * whether the Fungus flowchart is running. Show hides the current screen, pushes it on navStack
 * unless replacing, and presents the new one; PopTop reverses that by presenting the popped
 * screen. Each LateUpdate compares flowchart activity with the phone's interactive state and, only
 * on a change, broadcasts DisableInteractionState or EnableInteractionState down this object's
 * hierarchy. Awake must create navStack before DismissAllImmediate, which clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fungus;

namespace NorlaNia {
    public class FolderGameRoot : MonoBehaviour
    {
        [SerializeField]
        PhoneBehaviour phone;
        [SerializeField]
        private Flowchart flowchart;
        [SerializeField]
        FolderGameScreen[] screens;
        [SerializeField]
        FolderGameScreen homeScreen;
        [SerializeField]
        FolderGameScreen settingsNoGhost;
        [SerializeField]
        FolderGameScreen settingsGhost;
        [SerializeField]
        private Material uiInvertMaterial;
        private FolderGameScreen activeScreen;
        /// <summary>
        /// Screens left behind by Show, most recent on top; the active screen itself is not pushed
        /// until another screen replaces it.
        /// </summary>
        private Stack<FolderGameScreen> navStack;
        private CanvasGroup canvasGroup;
        public bool GhostModeAvailable
        {
            get { return flowchart.GetBooleanVariable("ghostMode"); }
        }

        /// <summary>
        /// One-shot flag: the next presented screen clears it and skips running its associated
        /// block.
        /// </summary>
        public bool HintDontExecute { get; set; }

        private CanvasGroup CanvasGroup
        {
            get
            {
                return canvasGroup ?
                    canvasGroup :
                    canvasGroup = GetComponent<CanvasGroup>();
            }
        }

        protected void Awake()
        {
            navStack = new Stack<FolderGameScreen>();
            DismissAllImmediate();
            phone.SnapOpacity(0, false);
        }

        public void SelectSettingsScreen(bool animate = true, bool replace = false)
        {
            // The variant follows the flowchart's ghostMode boolean at call time, so story state
            // decides which settings screen opens.
            Show(GhostModeAvailable ? settingsGhost : settingsNoGhost, animate, replace);
        }

        protected void LateUpdate()
        {
            // Checking phone.Interactive first means the broadcast and SetInteraction happen once
            // per transition rather than every frame.
            if (flowchart.HasExecutingBlocks())
            {
                if (phone.Interactive)
                {
                    gameObject.BroadcastMessage("DisableInteractionState", SendMessageOptions.DontRequireReceiver);
                    phone.SetInteraction(false);
                }
            }
            else
            {
                if (!phone.Interactive)
                {
                    gameObject.BroadcastMessage("EnableInteractionState", SendMessageOptions.DontRequireReceiver);
                    phone.SetInteraction(true);
                }
            }
        }

        public void ShowFirstScreen()
        {
            DismissAllImmediate();
            Show(homeScreen, false);
        }

        public void DismissAllImmediate()
        {
            foreach (var screen in screens)
            {
                screen.DismissScreen(false);
            }
            // Clearing the stack keeps Back from returning to screens that were just hidden.
            navStack.Clear();
            activeScreen = null;
        }

        /// <summary>
        /// Null screens and screens whose ScreenEnabled is false are ignored, leaving the current
        /// screen shown. With replace the outgoing screen is dropped: with home active, Show(A)
        /// then Show(B, replace: true) leaves the stack as [home], so Back returns to home rather
        /// than A.
        /// </summary>
        public void Show(FolderGameScreen screen, bool animate = true, bool replace = false)
        {
            if (!screen)
            {
                return;
            }

            if (!screen.ScreenEnabled)
            {
                // Skip
                return;
            }

            // Dismiss current screen
            if (activeScreen)
            {
                if (!replace)
                {
                    navStack.Push(activeScreen);
                }
                activeScreen.DismissScreen(animate);
            }

            activeScreen = screen;
            Debug.Log("Show " + screen.name);
            screen.PresentScreen(animate);
        }

        public void ShowAnimated(FolderGameScreen screen)
        {
            Show(screen);
        }

        public void ShowImmediate(FolderGameScreen screen)
        {
            Show(screen, false);
        }


        public void Back(bool animate = true)
        {
            PopTop(animate);
        }

        /// <summary>
        /// With an empty stack nothing changes, so the first screen cannot be backed out of.
        /// Example: home, then A, then B gives stack [home, A]; PopTop hides B and presents A,
        /// leaving [home].
        /// </summary>
        public void PopTop(bool animate = true)
        {
            if (navStack.Count == 0)
            {
                return;
            }

            if (activeScreen == null)
            {
                Debug.LogWarning("Why is this being called with null active scren?");
                return;
            }

            activeScreen.DismissScreen(animate);
            activeScreen = navStack.Pop();
            activeScreen.PresentScreen(animate);
        }
    }

}
