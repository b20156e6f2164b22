// Stand-in for Fungus's EventHandler base and the MessageReceived handler (Flowchart.SendFungusMessage).
using UnityEngine;

namespace Fungus
{
    public class EventHandler : MonoBehaviour
    {
        [HideInInspector] [SerializeField] protected Block parentBlock;

        public virtual Block ParentBlock { get { return parentBlock; } set { parentBlock = value; } }

        /// <summary>
        /// Fungus returns false unless this handler is the block's own event handler; this stub has
        /// no such check.
        /// </summary>
        public virtual bool ExecuteBlock()
        {
            if (parentBlock == null)
            {
                return false;
            }
            var flowchart = parentBlock.GetFlowchart();
            if (flowchart == null || !flowchart.isActiveAndEnabled)
            {
                return false;
            }
            return flowchart.ExecuteBlock(parentBlock);
        }
    }

    public class MessageReceived : EventHandler
    {
        [SerializeField] protected string message = "";

        public void OnSendFungusMessage(string message)
        {
            if (this.message == message)
            {
                ExecuteBlock();
            }
        }
    }
}
