using UnityEngine;
using Fungus;
using ZalnoFen;
using ZalnoFen.StateMachine;

public class DiscreteCommandListener : MonoBehaviour, IWriterListener, IDialogInputListener
{
    private Command[] runningCommands;

    protected virtual void Update() {
    }

    // Handle click event
    public void OnInput() {
    }

    // Handle writer events
    public void OnStart(AudioClip audioClip) {
    }
    public void OnPause()  {
    }
    public void OnResume() {
    }
    public void OnVoiceover(AudioClip voiceOverClip) {
    }
    /// <summary>
    /// Writes the finished line to the log roll unless the say is kept out of it (or is a clear);
    /// after an extending say it replaces the last entry instead of adding a duplicate.
    /// </summary>
    public void OnEnd(bool stopAudio) {
        var dialog = SayDialog.ActiveSayDialog;

        if (dialog) {
            var storyText = dialog.StoryText;
            // Narration with no speaking character is logged with an empty name.
            var characterName = "";
            if (SayDialog.speakingCharacter) {
                characterName = SayDialog.speakingCharacter.NameText;
            }

            if (LogRollState.Instance != null && SayCommand.lastSayAddsToLog) {
                if (SayCommand.lastSayWasExtend) {
                    LogRollState.Instance.ReplaceLastLine(characterName, 
                                                          storyText);
                } else {
                    LogRollState.Instance.AppendToLog(characterName, 
                                                      storyText);
                }
            }
        }
    }

    public void OnGlyph() {}


    public void OnNextLineEvent() {
        // A next-line event ends every command that may be terminated, including click waits.
        CommandExtensions.TerminateCommands();
    }
}
