// Stand-in for Fungus's Command base class (and the Comment/Label commands): a MonoBehaviour step of a Block.
using System.Collections.Generic;
using UnityEngine;

namespace Fungus
{
    public abstract class Command : MonoBehaviour
    {
        [HideInInspector] [SerializeField] protected int itemId = -1;
        [HideInInspector] [SerializeField] protected int indentLevel;

        public virtual int IndentLevel { get { return indentLevel; } set { indentLevel = value; } }

        public virtual int CommandIndex { get; set; }

        public virtual bool IsExecuting { get; set; }

        public virtual Block ParentBlock { get; set; }

        public virtual Flowchart GetFlowchart()
        {
            if (ParentBlock != null)
            {
                return ParentBlock.GetFlowchart();
            }
            var flowchart = GetComponent<Flowchart>();
            if (flowchart == null && transform.parent != null)
            {
                flowchart = transform.parent.GetComponent<Flowchart>();
            }
            return flowchart;
        }

        public virtual string GetFlowchartLocalizationId()
        {
            var flowchart = GetFlowchart();
            return flowchart != null ? flowchart.LocalizationId : "";
        }

        public virtual void Execute()
        {
            OnEnter();
        }

        public virtual void Continue()
        {
            Continue(CommandIndex + 1);
        }

        // Only the command its block is waiting on can move the block on.
        public virtual void Continue(int nextCommandIndex)
        {
            OnExit();
            // Fungus itself moves the parent block on whenever the command has one; this stub also
            // requires the command to be executing and to be the block's active command, so a late
            // or repeated Continue is ignored.
            if (ParentBlock != null && IsExecuting && ParentBlock.ActiveCommand == this)
            {
                IsExecuting = false;
                ParentBlock.JumpToCommandIndex = nextCommandIndex;
            }
        }

        public virtual void StopParentBlock()
        {
            OnExit();
            if (ParentBlock != null)
            {
                ParentBlock.Stop();
            }
        }

        public virtual void OnEnter() { }

        public virtual void OnExit() { }

        public virtual void OnStopExecuting() { }

        public virtual void OnReset() { }

        public virtual void GetConnectedBlocks(ref List<Block> connectedBlocks) { }

        public virtual string GetSummary()
        {
            return "";
        }

        public virtual Color GetButtonColor()
        {
            return Color.white;
        }

        public virtual bool IsPropertyVisible(string propertyName)
        {
            return true;
        }
    }

    [CommandInfo("", "Comment", "Use comments to record design notes and reminders about your game.")]
    public class Comment : Command
    {
        public override void OnEnter()
        {
            Continue();
        }
    }

    [CommandInfo("Flow", "Label", "Marks a position in the command list for execution to jump to.")]
    public class Label : Command
    {
        public override void OnEnter()
        {
            Continue();
        }
    }
}
