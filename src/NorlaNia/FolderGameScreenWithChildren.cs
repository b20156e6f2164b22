/*
 * Groups child screens: its enabled state derives from the children unless explicitly set, and
 * presenting it resets the current child to the first enabled one. NextScreen walks the children
 * cyclically from the current one, skipping disabled entries.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NorlaNia {
    public class FolderGameScreenWithChildren : FolderGameScreen
    {
        [SerializeField]
        private List<FolderGameScreen> children;

        private bool? enabledOverride;

        protected FolderGameScreen currentScreen;

        public override bool ScreenEnabled 
        { 
            // Once set, the override wins; otherwise it is enabled if any child is, so an empty
            // list yields false.
            get { return enabledOverride ?? children.Any(s => s.ScreenEnabled); }
            set { enabledOverride = value; }
        }

        public FolderGameScreen FirstScreen
        {
            get {
                return children.FirstOrDefault(s => s.ScreenEnabled);
            }
        }

        public FolderGameScreen NextScreen
        {
            get
            {
                // Example: children [A, B, C] with B disabled and current C: the search starts at
                // index 0 and returns A; if C is the only enabled child, the loop wraps back to
                // C's index and returns null.
                var idx = GetScreenIdx(currentScreen);
                if (idx == -1)
                    return null;

                var nextIdx = (idx + 1) % children.Count;
                while (nextIdx != idx)
                {
                    if (children[nextIdx].ScreenEnabled)
                        return children[nextIdx];
                    nextIdx = (nextIdx + 1) % children.Count;
                }
                return null;
            }
        }

        public override void PresentScreen(bool animate = true)
        {
            currentScreen = FirstScreen;
            base.PresentScreen(animate);
        }

        public int GetScreenIdx(FolderGameScreen child)
        {
            return children.IndexOf(child);
        }
    }

}
