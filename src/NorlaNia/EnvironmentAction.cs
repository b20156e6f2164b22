/*
 * Base class for clickable scene objects. It holds a cursor override, which CursorManager reads
 * when its 2D raycast hits this collider, and empty virtual mouse and editor hooks for subclasses
 * to override. SomethingIsRunning is the shared gate that subclasses check before acting on a
 * click. It is true while any close-up, video, options or loading screen, modal, phone, notepad,
 * soft scene change, map, postcard, executing Fungus block, menu or essay viewer is active, and
 * false only when all of them are idle.
 */
using Fungus;
using System;
using UnityEngine;

namespace NorlaNia
{
    public class EnvironmentAction: MonoBehaviour
    {
        #region Serialized
        /// <summary>
        /// Default means no override. CursorManager then picks the cursor from the subclass type:
        /// talk for NPC focus, magnifier for puzzle, point for incidental and walking for local
        /// transition.
        /// </summary>
        [SerializeField]
        private CursorTypes cursorOverride = CursorTypes.Default;

        #endregion

        #region Private Fields
        /// <summary>
        /// Set after a failed lookup, so the warning is logged only once per component and the
        /// scene search is not repeated.
        /// </summary>
        private bool warnedMissingFlowchart;

        private Flowchart cachedFlowchart;
        #endregion

        #region Properties
        /// <summary>
        /// Virtual, so a subclass can compute its cursor instead of using the serialized value.
        /// </summary>
        public virtual CursorTypes CursorOverride => cursorOverride;
        #endregion

        #region Unity Lifecycle Methods
        protected virtual void Reset()
        {
        }

        protected virtual void OnValidate()
        {
        }

        protected virtual void OnMouseDown()
        {
        }

        protected virtual void OnMouseUpAsButton()
        {
        }

        protected virtual void OnMouseOver()
        {
        }

        protected virtual void OnMouseExit()
        {
        }
        #endregion
        protected bool MapRaised
        {
            get
            {
                // False when no MapBehaviour instance exists.
                return MapBehaviour.Instance != null && MapBehaviour.Instance.Shown;
            }
        }

        protected virtual bool SomethingIsRunning
        {
            get
            {
                // The Flowchart search runs only until one is cached or the warning has fired.
                // After a failed search the flowchart check further down passes, so a missing
                // flowchart counts as idle.
                if (!cachedFlowchart && !warnedMissingFlowchart)
                {
                    var flowchart = UnityEngine.Object.FindObjectOfType<Flowchart>();

                    if (!flowchart)
                    {
                        if (!warnedMissingFlowchart)
                        {
                            Debug.LogWarning("No flowchart could be resolved for " + this.GetType() + "; masking!");
                            
                            warnedMissingFlowchart = true;
                        }
                    }
                    else
                    {
                        this.cachedFlowchart = flowchart;
                    }
                }

                // Each nested check passes when its instance is missing or hidden. Only if every
                // check passes does the innermost branch return false; any single visible or
                // active item falls through to return true.
                if (!CloseUpCurtainBehaviour.Instance || !CloseUpCurtainBehaviour.Instance.Visible)
                {
                    if (!GameVideoPlayer.Instance || !GameVideoPlayer.Instance.Playing)
                    {
                        if (!NorlaNiaOptionsState.Visible && !NorlaNiaLoadingState.Visible)
                        {
                            if (!AcquiredModal.Instance || !AcquiredModal.Instance.Visible)
                            {
                                if (!PhoneBehaviour.Instance || !PhoneBehaviour.Instance.Visible)
                                {
                                    if (!NotepadBehaviour.Instance || !NotepadBehaviour.Instance.Visible)
                                    {
                                        if (!NorlaNiaGameScene.Instance || !NorlaNiaGameScene.Instance.DoingSoftSceneChange)
                                        {
                                             if (!this.MapRaised)
                                            {
                                                if (!PostcardBehaviour.Instance || !PostcardBehaviour.Instance.Visible)
                                                {
                                                    if (!this.cachedFlowchart || !this.cachedFlowchart.HasExecutingBlocks())
                                                    {
                                                        if (!MenuDialog.ActiveMenuDialog || !MenuDialog.ActiveMenuDialog.IsActive())
                                                        {
                                                            if (!EssayViewer.Instance || !EssayViewer.Instance.Visible)
                                                            {
                                                                return false;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return true;
            }
        }
    }
}
