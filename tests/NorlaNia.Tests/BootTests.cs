/*
 * Loads the global UI scene and runs the state machine until it rests in the main menu. It then
 * checks the log for both ident videos reaching their loop point, and checks that a fresh save
 * offers New Game but not Continue.
 */
using NorlaNiaStart;
using UnityEngine;
using Xunit;

namespace NorlaNia.Tests
{
    public class BootTests : StandInTest
    {
        [Fact]
        public void BootPlaysTheIdentThenShowsTheMainMenuWithNewGameOnAFreshSave()
        {
            GlobalUIScene.Register();
            StandIn.LoadSceneNow(GlobalUIScene.Name);

            var machine = NorlaNiaStateMachine.Instance;
            // RunUntil gives up after the given seconds and returns false, so a boot that never
            // reaches an idle main menu fails here instead of hanging.
            Assert.True(StandIn.RunUntil(() => machine.State is NorlaNiaMainMenu && !machine.IsTransitioning, 60f));

            Assert.Contains("VideoPlayer_LoopPointReached: RalleRen", StandIn.Log);
            Assert.Contains("VideoPlayer_LoopPointReached: Calnozo", StandIn.Log);
            var content = machine.MainMenuState.transform.Find("Content");
            Assert.True(content.Find("NewGameButton").gameObject.activeSelf);
            Assert.False(content.Find("ContinueButton").gameObject.activeSelf);
            // The buttons are checked before the menu counts as shown, so their active flags must
            // already be set while the menu is still appearing.
            Assert.True(StandIn.RunUntil(() => Program.IsMenuShown(machine.MainMenuState), 30f));
        }
    }
}
