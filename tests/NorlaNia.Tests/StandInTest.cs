using UnityEngine;
using Xunit;

// The engine stand-in is one world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorlaNia.Tests
{
    /// <summary>
    /// Each test starts from an empty world with its own persistentDataPath.
    /// </summary>
    public abstract class StandInTest
    {
        protected StandInTest()
        {
            StandIn.Reset();
            NorlaNiaStart.GlobalUIScene.AllScenes.Clear();
        }
    }
}
