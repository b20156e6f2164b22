/*
 * Flowchart command that unlocks the named achievement through the VN state machine and continues
 * at once; its editor summary flags a missing id.
 */
using Fungus;
using ZalnoFen.StateMachine.VN;
using UnityEngine;

namespace ZalnoFen
{
    [CommandInfo("_ZalnoFen",
                 "Achievement: Unlock",
                 "Unlock an achievement with a given name!")]
    [AddComponentMenu("")]
    [ExecuteInEditMode]
    public class UnlockAchievementCommand : Command
    {
        [Tooltip("The ID of the achievement to unlock")]
        public string achievementId;

        public override void OnEnter() {
            // The id is passed as is, even when empty.
            VNStateMachine.Instance.UnlockAchievement(achievementId);
            Continue();
        }

        public override string GetSummary() {
            if (string.IsNullOrEmpty(achievementId)) {
                return  $"Error: No achievement ID given";
            }

            return  $"Unlock achievement {achievementId}";
        }
    }
}
