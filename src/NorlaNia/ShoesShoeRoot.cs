/*
 * Shoe container inside a drawer, with one method per shoe type that calls the inherited Show by
 * name.
 */
using UnityEngine;

namespace NorlaNia {
    public class ShoesShoeRoot : ShoesContentRoot {
        public void ShowFlop() {
            this.Show("FLOPS");
        }

        public void ShowShoe() {
            this.Show("SHOE");
        }

        public void ShowSneaker() {
            this.Show("SNEAKER");
        }
    }
}
