/*
 * A Fungus command that empties the on-screen say dialog by removing its speaker and portrait and
 * writing a clear tag. The block continues only after that write completes.
 */
using UnityEngine;
using Fungus;

namespace ZalnoFen
{
    [CommandInfo("_ZalnoFen", 
                 "Say: Clear", 
                 "Clears the SayDialog on screen.")]
    [AddComponentMenu("")]
    [ExecuteInEditMode]
    public class ClearSayDialogCommand : Command
    {
        [Tooltip("Fade out the dialog box when writing has finished and not waiting for input.")]
        [SerializeField] protected bool fadeWhenDone = true;

        [Tooltip("Stop playing voiceover when text finishes writing.")]
        [SerializeField] protected bool stopVoiceover = true;

        public override void OnEnter()
        {
            SayDialog sd = SayDialog.GetSayDialog();
            // With no say dialog there is nothing to clear, so the block continues at once.
            if (sd == null)
            {
                Continue(); return;
            }

            sd.SetCharacter(null);
            sd.SetCharacterImage(null);

            // A clear adds nothing to the log roll and replaces nothing in it.
            SayCommand.lastSayAddsToLog = false;

            // Continue is the completion callback, and the fade and voiceover flags come from the
            // serialized fields.
            sd.Say("{c}", false, false, fadeWhenDone, stopVoiceover, false, null, Continue);
        }
    }
}
