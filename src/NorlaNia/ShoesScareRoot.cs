/*
 * Scare container inside a drawer. It relays scare animation signals to its Drawer and has one
 * method per scare that calls the inherited Show with that scare's name. ExecuteInEditMode lets it
 * run outside play mode, where the drawer's edit-mode previews call it.
 */
using UnityEngine;

namespace NorlaNia {
    [ExecuteInEditMode]
    public class ShoesScareRoot : ShoesContentRoot {
        public void SignalReaction() {
            this.Drawer.SignalReaction();
        }

        public void ScareStartingRetreat() {
            // Setting the drawer's close signal ends its WaitForClose early, so the drawer
            // coroutine finishes as the scare retreats.
            this.Drawer.SignalTimeToClose();
        }

        public void ShowBlood() {
            this.Show("Blood");
        }

        public void ShowBugs() {
            this.Show("Bugs");
        }

        public void ShowCandle() {
            this.Show("Candle");
        }

        public void ShowCheshire() {
            this.Show("Cheshire");
        }

        public void ShowDarkVortex() {
            this.Show("DarkVortex");
        }

        public void ShowDoll() {
            this.Show("Doll");
        }

        public void ShowEyeball() {
            this.Show("Eyeball");
        }

        public void ShowGameBoy() {
            this.Show("GameBoy");
        }

        public void ShowGhostHands() {
            this.Show("GhostHands");
        }

        public void ShowGrossStuff() {
            this.Show("GrossStuff");
        }

        public void ShowMirror() {
            this.Show("Mirror");
        }

        public void ShowOldHand() {
            this.Show("OldHand");
        }

        public void ShowOuijaGhost() {
            this.Show("OuijaGhost");
        }

        public void ShowSkull() {
            this.Show("Skull");
        }

        public void ShowStairs() {
            this.Show("Stairs");
        }
    }
}
