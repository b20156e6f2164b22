/*
 * Tags a shoe item with its type. ContentType casts that type by underlying value to
 * ShoesContents.
 */
using UnityEngine;

namespace NorlaNia {
    public class ShoesShoe: MonoBehaviour {
        [SerializeField]
        private ShoesShoeType shoeType;

        public ShoesShoeType ShoeType => this.shoeType;

        public ShoesContents ContentType => (ShoesContents)this.shoeType;

    }
}
