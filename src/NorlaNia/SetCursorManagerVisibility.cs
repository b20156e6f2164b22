/*
 * PlayMaker action that sets the cursor manager singleton's Visible flag from visibleState once on
 * entering the state, then finishes. If there is no cursor manager, it logs a warning instead.
 * Reset makes visible the default.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace NorlaNia
{
    [ActionCategory(ActionCategory.Effects)]
    [Tooltip("Sets the visibility state of the global L8rG8r cursor.")]
    public class SetCursorManagerVisibility : FsmStateAction
    {
        public FsmBool visibleState;

        public override void Reset()
        {
            visibleState = true;
        }
        
        public override void OnEnter()
        {
            DoSetCursorVisibility();
            Finish();
		}
        
        void DoSetCursorVisibility()
        {
            if (CursorManager.Instance)
            {
                CursorManager.Instance.Visible = visibleState.Value;
            }
            else
            {
                LogWarning("No CursorManager instance available!");
            }
        }
    }
}
