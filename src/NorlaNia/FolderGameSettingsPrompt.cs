/*
 * Handles letter-by-letter code entry for a settings screen. Each keystroke reaches
 * OnValueChanged, which takes the first typed character, keeps it only if it is an A–Z letter
 * after uppercasing, writes it into the next Text box and empties the input field so it never
 * holds more than one character. When every box is filled, Done compares the joined letters to a
 * fixed word and runs either an unlock block or an incorrect block on the flowchart.
 * EnableInteractionState resets everything and refocuses the field.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Fungus;

namespace NorlaNia {
    [RequireComponent(typeof(CanvasGroup))]
    [RequireComponent(typeof(FolderGameScreen))]
    public class FolderGameSettingsPrompt : MonoBehaviour
    {
        [SerializeField]
        InputField inputField;
        [SerializeField]
        Text[] textBoxes;
        [SerializeField]
        FolderGameScreen ghostModeSettings;
        [SerializeField]
        Flowchart flowchart;

        string composed = "";
        int textIdx = 0;
        
        private FolderGameScreen screen;
        private FolderGameScreen Screen
        {
            get
            {
                return screen ? screen : screen = GetComponent<FolderGameScreen>();
            }
        }

        private CanvasGroup canvasGroup;
        private CanvasGroup CanvasGroup
        {
            get
            {
                return canvasGroup ? canvasGroup : canvasGroup = GetComponent<CanvasGroup>();
            }
        }

        private void OnEnable()
        {
            EnableInteractionState();
        }
        /// <summary>
        /// Runs on enable and also matches the message FolderGameRoot broadcasts when the flowchart
        /// goes idle, so an attempt can start again from the first box.
        /// </summary>
        public void EnableInteractionState()
        {
            composed = "";
            inputField.text = "";
            foreach (var text in textBoxes)
            {
                text.text = "";
            }
            textIdx = 0;
            inputField.Select();
            inputField.ActivateInputField();
        }

        public void OnValueChanged(string s)
        {
            if (!string.IsNullOrEmpty(s))
            {
                var c = s.Substring(0, 1);
                c = c.ToUpperInvariant();
                // Non-letters such as digits are not counted, but the field is still cleared
                // below.
                if (alpha.IsMatch(c))
                {
                    var currBox = textBoxes[textIdx];
                    composed += c;
                    currBox.text = c;
                    textIdx++;
                    // Example: with five boxes, the fifth accepted letter makes textIdx 5 and
                    // triggers Done.
                    if (textIdx == textBoxes.Length)
                    {
                        Done();
                    }
                }
                inputField.text = "";
            }
        }

        Regex alpha = new Regex("[A-Z]");
        private void Done()
        {
            if (composed == "GHOST")
            {
                flowchart.ExecuteBlock("Settings-Unlock");
            }
            else
            {
                flowchart.ExecuteBlock("Settings-Incorrect");
            }
        }

        private void Update()
        {
            // Re-selecting every frame keeps keyboard focus on the field even after clicks
            // elsewhere.
            inputField.Select();
            inputField.ActivateInputField();
        }
    }
}
