using System.Linq;
using UnityEngine;
using Fungus;

namespace NorlaNia
{
    /// <summary>
    /// Links a Fungus flowchart with PlayMaker state machines for an item-matching game. The Speak
    /// methods run a reaction block and then send "RECALCULATE" to the game FSM. Assign stores the
    /// picked item and sends the sibling name as an event to that item's FSM.
    /// </summary>
    public class MatchInheritanceHelper : MonoBehaviour
    {
        [SerializeField]
        private Flowchart flowchart;

        [SerializeField]
        private PlayMakerFSM gameFSM;

        [SerializeField]
        private GameObject[] itemRoots;
        

        /// <summary>
        /// The Prince and Princess methods differ only in which block they run, and the likes and
        /// dislikes methods share one block. Each one also sends RECALCULATE after starting the
        /// block.
        /// </summary>
        public void SpeakPrinceLikes()
        {
            flowchart.ExecuteBlock("PrinceReactions");
            gameFSM.SendEvent("RECALCULATE");
        }

        public void SpeakPrinceDislikes()
        {
            flowchart.ExecuteBlock("PrinceReactions");
            gameFSM.SendEvent("RECALCULATE");
        }

        public void SpeakPrincessLikes()
        {
            flowchart.ExecuteBlock("PrincessReactions");
            gameFSM.SendEvent("RECALCULATE");
        }

        public void SpeakPrincessDislikes()
        {
            flowchart.ExecuteBlock("PrincessReactions");
            gameFSM.SendEvent("RECALCULATE");
        }
        
        /// <summary>
        /// Receives the two name parts from MatchInheritanceButton.
        /// </summary>
        public void Assign(string siblingName, string itemName)
        {
            Debug.LogFormat("Assign({0},{1})", siblingName, itemName);
            // The Fungus variable gets the item name in its original case, before normalisation.
            flowchart.SetStringVariable("pickedItem", itemName);

			// The upper-cased sibling name becomes the PlayMaker event name, so "Prince" is sent
			// as "PRINCE".
			siblingName = siblingName.ToUpperInvariant();
			itemName = itemName.ToLowerInvariant();
            // Root names are lower-cased too, so "Crown" matches "crown" or "CROWN". If several
            // roots match, the first one in the array is used.
            var root = itemRoots.FirstOrDefault(item => item.name.ToLowerInvariant() == itemName);
            if (root)
            {
               var fsm = root.GetComponent<PlayMakerFSM>();
                if (fsm)
                {
                    fsm.SendEvent(siblingName);
                }
                else
                {
                    Debug.LogErrorFormat(root, "Could not find FSM attached to object with name {0}", itemName);
                }
            }
            else
            {
                Debug.LogErrorFormat("Could not resolve item with root named {0}", itemName);
            }
        }
    }
}
