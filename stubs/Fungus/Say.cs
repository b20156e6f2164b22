// Stand-in for Fungus's Say command and the ILocalizable interface.
using UnityEngine;

namespace Fungus
{
    public interface ILocalizable
    {
        void SetStandardText(string standardText);
        string GetStringId();
    }

    [CommandInfo("Narrative", "Say", "Writes text in a dialog box.")]
    public class Say : Command, ILocalizable
    {
        [TextArea(5, 10)] [SerializeField] protected string storyText = "";
        [SerializeField] protected Character character;
        [SerializeField] protected Sprite portrait;
        [SerializeField] protected AudioClip voiceOverClip;
        [SerializeField] protected bool showAlways = true;
        [SerializeField] protected int showCount = 1;
        [SerializeField] protected bool extendPrevious = false;
        [SerializeField] protected bool fadeWhenDone = true;
        [SerializeField] protected bool waitForClick = true;
        [SerializeField] protected bool stopVoiceover = true;
        [SerializeField] protected bool waitForVO = false;
        [SerializeField] protected SayDialog setSayDialog;

        protected int executionCount;

        public override void OnEnter()
        {
            if (!showAlways && executionCount >= showCount)
            {
                Continue();
                return;
            }
            executionCount++;

            if (character != null && character.SetSayDialog != null)
            {
                SayDialog.ActiveSayDialog = character.SetSayDialog;
            }
            if (setSayDialog != null)
            {
                SayDialog.ActiveSayDialog = setSayDialog;
            }

            var sayDialog = SayDialog.GetSayDialog();
            if (sayDialog == null)
            {
                Continue();
                return;
            }

            sayDialog.SetActive(true);
            sayDialog.SetCharacter(character);
            sayDialog.SetCharacterImage(portrait);

            string displayText = storyText;
            foreach (var customTag in CustomTag.activeCustomTags)
            {
                displayText = displayText.Replace(customTag.TagStartSymbol, customTag.ReplaceTagStartWith);
                if (customTag.TagEndSymbol != "" && customTag.ReplaceTagEndWith != "")
                {
                    displayText = displayText.Replace(customTag.TagEndSymbol, customTag.ReplaceTagEndWith);
                }
            }
            var flowchart = GetFlowchart();
            string subbedText = flowchart != null ? flowchart.SubstituteVariables(displayText) : displayText;

            sayDialog.Say(subbedText, !extendPrevious, waitForClick, fadeWhenDone, stopVoiceover, waitForVO, voiceOverClip, delegate { Continue(); });
        }

        public override string GetSummary()
        {
            string namePrefix = character != null ? character.NameText + ": " : "";
            return namePrefix + (extendPrevious ? "EXTEND \"" : "\"") + storyText + "\"";
        }

        public override void OnReset()
        {
            executionCount = 0;
        }

        public override void OnStopExecuting()
        {
            var sayDialog = SayDialog.GetSayDialog();
            if (sayDialog != null)
            {
                sayDialog.Stop();
            }
        }

        public virtual void SetStandardText(string standardText)
        {
            storyText = standardText;
        }

        public virtual string GetStringId()
        {
            return "SAY." + GetFlowchartLocalizationId() + "." + itemId + "." + (character != null ? character.NameText : "");
        }
    }
}
