/*
 * Runs one line of dialog in a Fungus flowchart. It picks the active say dialog, applies custom
 * tag replacements and then variable substitution, writes the text, and decides how the command
 * finishes. Static flags record whether the last line extended the previous one and whether it
 * belongs in the log roll; the writer listener reads them when the line ends. A non-sentinel line
 * that needs no click continues as soon as writing is done. Any other line waits through
 * WaitForComplete until other running commands finish and, if required, until a click marks it
 * terminated.
 */
using UnityEngine;
using Fungus;
using Localization;
using ZalnoFen.StateMachine.Autobattle;
using ZalnoFen.StateMachine.LogRoll;
using ZalnoFen.StateMachine.VN;

namespace ZalnoFen {
    // This is the core "write text" command,
    // with all the extensions and flair.
    [CommandInfo("_ZalnoFen", 
                 "Say", 
                 "Say command, but with that zalnofen flair.")]
    [AddComponentMenu("")]
    [ExecuteInEditMode]
    public class SayCommand : Say, ILocalizable, IWaitCommand, ITerminatable
    {
        // Is this a "busy", "blocking" say command?
        [Tooltip("Does this say block a number of other long-running actions (like moves or fades)?")]
        public bool isSentinel = true;

        // Was this say command associated with a different i18n key?
        [Tooltip("Was this say command associated with a different i18n key?")]
        public string overrideLocalizationKey;

        // Can this command be terminated early by a click?
        [HideInInspector]
        [Tooltip("Can this command be terminated early by a click?")]
        public bool allowEarlyTerminate = true;
        /// <summary>
        /// Read into lastSayAddsToLog each time the line runs.
        /// </summary>
        public BooleanData addToLogRoll = new BooleanData(true);

        /// <summary>
        /// Static, so they only ever describe the most recently started line; OnEnter sets them
        /// just before writing begins.
        /// </summary>
        public static bool lastSayWasExtend = false;
        public static bool lastSayAddsToLog = true;

        public string StoryText { get => storyText; set => storyText = value; }

        /// <summary>
        /// Backed by the static waiter set in WaitCommandExtensions, not by a field of this
        /// command.
        /// </summary>
        public bool Waiting => this.IsWaiting();

        public bool Terminated => this.IsTerminated();


        public override void OnEnter()
        {
            // Resets per-run state first, because the static sets outlive each execution.
            this.ClearTerminated();
            this.ClearWaiting();

            // E.g. with showCount 1 and showAlways off, the first run shows the line and raises
            // executionCount to 1, and every later run skips straight to Continue.
            if (!showAlways && executionCount >= showCount) {   // Stop if we've already shown hte character the required number of times.
                Continue();
                return;
            }

            executionCount++;
            // check if character has dialog active
            if (character != null && character.SetSayDialog != null) {
                // A character's own dialog is applied first; an explicit dialog set on the
                // command, checked next, overrides it.
                SayDialog.ActiveSayDialog = character.SetSayDialog;
            }

            // check if say ahs explicit dialog active
            if (setSayDialog != null) {
                SayDialog.ActiveSayDialog = setSayDialog;
            }

            SayDialog sayDialog = SayDialog.GetSayDialog();

            // With no dialog available, the line is not written and the flowchart moves on.
            if (sayDialog == null)
            {
                Continue();
                return;
            }

            Flowchart flowchart = GetFlowchart();

            sayDialog.SetActive(true);
            sayDialog.SetCharacter(character);
            sayDialog.SetCharacterImage(portrait);

            string displayText = storyText;

            // Apply the active custom tag replacements
            var activeCustomTags = CustomTag.activeCustomTags;
            // Tag start symbols are always replaced. End symbols are replaced only when both the
            // symbol and its replacement are non-empty, since String.Replace throws on an empty
            // search string.
            for (int i = 0; i < activeCustomTags.Count; i++) {
                var customTag = activeCustomTags[i];
                displayText = displayText.Replace(customTag.TagStartSymbol,
                                                  customTag.ReplaceTagStartWith);
                if (customTag.TagEndSymbol != "" &&
                    customTag.ReplaceTagEndWith != "") {
                    displayText = displayText.Replace(customTag.TagEndSymbol,
                                                      customTag.ReplaceTagEndWith);
                }
            }

            // Variables are substituted after tag replacement, so replacement text may itself
            // contain variable references.
            string subbedText = flowchart.SubstituteVariables(displayText);

            // Set before Say so the writer's end event, which reads these flags, sees this line's
            // values.
            lastSayWasExtend = extendPrevious;
            lastSayAddsToLog = addToLogRoll.Value;
            // The second argument is the clear flag, so an extending line appends to the text
            // already on screen instead of replacing it.
            sayDialog.Say(subbedText, !extendPrevious, waitForClick,
                          fadeWhenDone, stopVoiceover, waitForVO,
                          voiceOverClip,
                          // When done...
                          ()=>{
                              // Only a non-sentinel line without click wait finishes straight
                              // away. Every other line waits for the other running commands and,
                              // with waitForClick, for a termination mark.
                              if (!isSentinel && !waitForClick) {
                                  this.SignalCommandComplete();
                                  Continue();
                                  return;
                              }

                              StartCoroutine(this.WaitForComplete(waitForClick));
                          });

            // Signals the start once Say has been called; the completion signal comes later from
            // the done callback or from WaitForComplete.
            this.SignalCommandStarted();
        }

        protected virtual string ProcessText(string text,
                                             bool clearPrevious,
                                             bool waitForInput,
                                             bool fadeWhenDone,
                                             bool stopVoiceover,
                                             AudioClip voiceOverClip) {
            return text;
        }

        /// <summary>
        /// An override key takes precedence. Otherwise the id is "SAY." plus the flowchart's
        /// localization id and this command's item id, e.g. flowchart id F and item 12 give
        /// "SAY.F.12".
        /// </summary>
        public override string GetStringId()
        {
            if (!string.IsNullOrEmpty(overrideLocalizationKey)) {
                return overrideLocalizationKey;
            }

            return "SAY." + this.GetFlowchartLocalizationId(
                       ) + "." + this.itemId;
        }

        /// <summary>
        /// Clears the static marks as well, since a reset would otherwise leave them set.
        /// </summary>
        public override void OnReset() {
            this.ClearTerminated();
            this.ClearWaiting();
            base.OnReset();
        }
        


        /// <summary>
        /// Sentinel lines get a "&gt; " prefix in the summary.
        /// </summary>
        public override string GetSummary()
        {
            string prefix = "";
            if (this.isSentinel) {
                prefix = "> ";
            }
            return prefix + base.GetSummary();
        }


        /// <summary>
        /// Only adds the mark; WaitForComplete sees it on its next frame check.
        /// </summary>
        public virtual void Terminate() {
            this.MarkTerminated();
        }

        /// <summary>
        /// Taken straight from the hidden allowEarlyTerminate field.
        /// </summary>
        public virtual bool MayTerminate => allowEarlyTerminate;

    }
}
