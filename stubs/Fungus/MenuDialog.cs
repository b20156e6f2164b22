// Stand-in for Fungus's MenuDialog (option buttons that run a block when clicked) and SelectOnEnable.
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fungus
{
    public class MenuDialog : MonoBehaviour
    {
        [Tooltip("Automatically select the first interactable button when the menu is shown.")]
        [SerializeField] protected bool autoSelectFirstButton = false;

        protected Button[] cachedButtons;
        protected Slider cachedSlider;

        public static MenuDialog ActiveMenuDialog { get; set; }

        public virtual int DisplayedOptionsCount
        {
            get
            {
                int count = 0;
                foreach (var button in cachedButtons)
                {
                    if (button.gameObject.activeSelf)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Fungus's MenuDialog also checks for an EventSystem on Start and spawns one from its
        /// prefab when there is none; this stub has no Start, so without an EventSystem already in
        /// the scene the option buttons get no clicks.
        /// </summary>
        protected virtual void Awake()
        {
            cachedButtons = GetComponentsInChildren<Button>();
            cachedSlider = GetComponentInChildren<Slider>();
            if (Application.isPlaying)
            {
                Clear();
            }
        }

        public virtual bool IsActive()
        {
            return gameObject.activeInHierarchy;
        }

        public virtual void Clear()
        {
            StopAllCoroutines();
            foreach (var button in cachedButtons)
            {
                button.onClick.RemoveAllListeners();
                button.gameObject.SetActive(false);
            }
            if (cachedSlider != null)
            {
                cachedSlider.gameObject.SetActive(false);
            }
        }

        public virtual void HideSayDialog()
        {
            var sayDialog = SayDialog.GetSayDialog();
            if (sayDialog != null)
            {
                sayDialog.FadeWhenDone = true;
            }
        }

        // Shows the next free cached button; clicking it clears the menu, hides it and runs the block next frame.
        public virtual bool AddOption(string text, bool interactable, bool hideOption, Block targetBlock)
        {
            if (hideOption)
            {
                return false;
            }
            foreach (var button in cachedButtons)
            {
                if (button.gameObject.activeSelf)
                {
                    continue;
                }
                ActiveMenuDialog = this;
                button.gameObject.SetActive(true);
                button.interactable = interactable;
                if (interactable && autoSelectFirstButton && EventSystem.current != null
                    && EventSystem.current.currentSelectedGameObject == null)
                {
                    EventSystem.current.SetSelectedGameObject(button.gameObject);
                }
                var buttonText = button.GetComponentInChildren<Text>();
                if (buttonText != null)
                {
                    buttonText.text = text;
                }
                var block = targetBlock;
                button.onClick.AddListener(delegate
                {
                    if (EventSystem.current != null)
                    {
                        EventSystem.current.SetSelectedGameObject(null);
                    }
                    StopAllCoroutines();
                    Clear();
                    HideSayDialog();
                    if (block != null)
                    {
                        var flowchart = block.GetFlowchart();
                        gameObject.SetActive(false);
                        flowchart.StartCoroutine(CallBlock(block));
                    }
                });
                return true;
            }
            return false;
        }

        protected IEnumerator CallBlock(Block block)
        {
            yield return new WaitForEndOfFrame();
            block.StartExecution();
        }
    }

    [RequireComponent(typeof(Selectable))]
    public class SelectOnEnable : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
            var selectable = GetComponent<Selectable>();
            if (selectable != null)
            {
                selectable.Select();
            }
        }
    }
}
