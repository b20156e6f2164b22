/*
 * Sends the "CheckComplete" Fungus message to a serialized flowchart on mouse down, but only while
 * nothing is running.
 */
using Fungus;
using UnityEngine;

namespace NorlaNia
{
    public class EnvironmentDemoCheckClick: EnvironmentAction
    {
        [SerializeField]
        private Flowchart flowchart;

        protected override void OnMouseDown()
        {
            if (!this.SomethingIsRunning)
            {
                this.flowchart.SendFungusMessage("CheckComplete");
            }
        }

        protected override bool SomethingIsRunning
        {
            get
            {
                // Extends the base gate so that an active soft scene change on the game scene also
                // counts as busy.
                return base.SomethingIsRunning || NorlaNiaGameScene.Instance && NorlaNiaGameScene.Instance.DoingSoftSceneChange;
            }
        }
    }
}
