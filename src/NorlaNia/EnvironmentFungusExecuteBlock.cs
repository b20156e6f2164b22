/*
 * On a completed click, runs the named block in a serialized Fungus flowchart when nothing is
 * running.
 */
using Fungus;
using UnityEngine;

namespace NorlaNia
{
    public class EnvironmentFungusExecuteBlock: EnvironmentAction
    {
        [SerializeField]
        Flowchart flowchart;

        [SerializeField]
        string blockName;

        protected override void OnMouseUpAsButton()
        {
            if (!this.SomethingIsRunning)
            {
                // If the flowchart is unset or the block name is empty, the click does nothing.
                if (this.flowchart && !string.IsNullOrEmpty(blockName))
                {
                    this.flowchart.ExecuteBlock(this.blockName);
                }
            }
        }
    }
}
