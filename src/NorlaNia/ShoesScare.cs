/*
 * Tags one scare item with its type and passes its reaction and retreat calls up to the enclosing
 * scare root, which relays them to the drawer.
 */
using UnityEngine;

namespace NorlaNia {
    public class ShoesScare: MonoBehaviour {

        [SerializeField]
        private ShoesScareType scareType;

        public ShoesScareType ScareType => this.scareType;

        /// <summary>
        /// The cast goes by underlying value, so each ShoesScareType value must equal the matching
        /// ShoesContents value.
        /// </summary>
        public ShoesContents ContentType => (ShoesContents)this.scareType;
        
        // generated at runtime
        private ShoesScareRoot scareRoot;

        private ShoesScareRoot ScareRoot {
            get {
                if (!this.scareRoot) {
                    return this.scareRoot = this.GetComponentInParent<ShoesScareRoot>();
                } else return this.scareRoot;
            }
        }

        public void StartRetreat() {
            this.ScareRoot.ScareStartingRetreat();
        }

        public void SignalReaction() {
            this.ScareRoot.SignalReaction();
        }
    }
}
