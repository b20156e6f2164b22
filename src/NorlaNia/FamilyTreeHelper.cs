/*
 * Runs the Fungus block Exit-Complete when the back button is clicked and every peg in allPegs
 * reports Placed, otherwise Exit-Incomplete.
 */
using Fungus;
using System.Linq;
using UnityEngine;

namespace NorlaNia
{
    public class FamilyTreeHelper : MonoBehaviour
    {
        # pragma warning disable
		[SerializeField] Flowchart flowchart;
		[SerializeField] FamilyTreePeg[] allPegs;
        bool startedComplete;

        /// <summary>
        /// All returns true for an empty array, so a tree with no pegs counts as complete.
        /// </summary>
        bool Complete => allPegs.All(peg => peg.Placed);

        protected void Start()
        {
            startedComplete = Complete;
        }

        public void OnBackClicked()
        {
            flowchart.ExecuteBlock(Complete ? "Exit-Complete" : "Exit-Incomplete");
        }

        public void DidPlacePeg(FamilyTreePeg peg)
        {
        }
    }
}
