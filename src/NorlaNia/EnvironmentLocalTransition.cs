/*
 * On click, when nothing is running, asks the game scene to soft-change to targetSceneName without
 * clearing its instance. An empty name does nothing.
 */
using UnityEngine;

namespace NorlaNia
{
    public class EnvironmentLocalTransition: EnvironmentAction
    {
        [SerializeField]
        private string targetSceneName;

        protected override void OnMouseUpAsButton()
        {
            if (!this.SomethingIsRunning)
            {
                if (!string.IsNullOrEmpty(targetSceneName))
                {
                    NorlaNiaGameScene.Instance.DoSoftSceneChange(this.targetSceneName, clearInstance: false);
                }
            }
        }
    }
}
