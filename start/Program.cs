// The start: does the engine's part at launch. It builds the GlobalUI scene in code (scenes are not
// in the repository), loads it as the player's first scene, runs the frame loop, prints each state
// the state machine enters, and ends once the main menu is shown.
using System;
using System.IO;
using NorlaNia;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace NorlaNiaStart
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            StandIn.Reset();
            StandIn.PersistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NorlaNia");
            GlobalUIScene.Register();
            StandIn.LoadSceneNow(GlobalUIScene.Name);

            object lastState = null;
            bool atMenu = StandIn.RunUntil(() =>
            {
                var machine = NorlaNiaStateMachine.Instance;
                var state = machine ? machine.State : null;
                if (state != lastState)
                {
                    lastState = state;
                    Console.WriteLine("State entered: " + (state == null ? "none" : state.GetType().Name));
                }
                return state is NorlaNiaMainMenu && !machine.IsTransitioning && IsMenuShown(machine.MainMenuState);
            }, 120f);

            Console.WriteLine(atMenu ? "Main menu reached." : "The main menu was not reached.");
            return atMenu ? 0 : 1;
        }

        /// <summary>
        /// The menu's content is shown once the opening video has been dismissed.
        /// </summary>
        public static bool IsMenuShown(NorlaNiaMainMenu menu)
        {
            var content = menu.transform.Find("Content").GetComponent<CanvasGroup>();
            return content.alpha >= 1f;
        }
    }
}
