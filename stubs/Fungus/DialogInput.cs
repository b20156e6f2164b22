// Stand-in for Fungus's DialogInput: a click or key press sends OnNextLineEvent to the IDialogInputListeners on the dialog.
using UnityEngine;
using UnityEngine.EventSystems;

namespace Fungus
{
    public interface IDialogInputListener
    {
        void OnNextLineEvent();
    }

    public enum ClickMode
    {
        Disabled,
        ClickAnywhere,
        ClickOnDialog
    }

    public class DialogInput : MonoBehaviour, IPointerClickHandler
    {
        [Tooltip("Click to advance story")]
        [SerializeField] protected ClickMode clickMode = ClickMode.ClickAnywhere;
        [Tooltip("Delay between consecutive clicks. Useful to prevent accidentally clicking through story.")]
        [SerializeField] protected float nextClickDelay = 0f;
        [Tooltip("Ignore clicks while a menu dialog shows options")]
        [SerializeField] protected bool ignoreMenuClicks = true;

        protected bool nextLineInputFlag;
        protected float ignoreClickTimer;

        public virtual void SetNextLineFlag()
        {
            nextLineInputFlag = true;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (clickMode == ClickMode.ClickOnDialog)
            {
                SetNextLineFlag();
            }
        }

        protected virtual void Update()
        {
            // Fungus reads the standalone input module's Submit button instead; here only Return
            // and Space count, whatever the input settings bind.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space))
            {
                SetNextLineFlag();
            }
            if (clickMode == ClickMode.ClickAnywhere && Input.GetMouseButtonDown(0))
            {
                SetNextLineFlag();
            }

            if (ignoreClickTimer > 0f)
            {
                ignoreClickTimer = Mathf.Max(ignoreClickTimer - Time.deltaTime, 0f);
            }

            // A click aimed at an open menu is not a next-line click.
            if (ignoreMenuClicks && MenuDialog.ActiveMenuDialog != null && MenuDialog.ActiveMenuDialog.IsActive()
                && MenuDialog.ActiveMenuDialog.DisplayedOptionsCount > 0)
            {
                nextLineInputFlag = false;
            }

            if (nextLineInputFlag && clickMode != ClickMode.Disabled && ignoreClickTimer <= 0f)
            {
                nextLineInputFlag = false;
                ignoreClickTimer = nextClickDelay;
                foreach (var listener in GetComponentsInChildren<IDialogInputListener>())
                {
                    listener.OnNextLineEvent();
                }
            }
            nextLineInputFlag = false;
        }
    }
}
