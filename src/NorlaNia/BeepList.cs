using UnityEngine;

namespace NorlaNia {
    [CreateAssetMenu(menuName = "Beep List", order = 402)]
    public class BeepList : ScriptableObject {
        public AudioClip[] beeps = defaultClips;
        /// <summary>
        /// A shared empty array gives new assets a non-null list.
        /// </summary>
        private static readonly AudioClip[] defaultClips = new AudioClip[] { };
    } // End BeepList class
} // End NorlaNia namespace
