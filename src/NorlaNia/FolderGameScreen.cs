/*
 * Base behaviour for one folder-game screen: presenting activates its GameObject and, unless the
 * parent FolderGameRoot's HintDontExecute is set, runs its named block on a Fungus flowchart,
 * while dismissing only deactivates it. The root and flowchart references are looked up on first
 * use and cached.
 */
using UnityEngine;
using Fungus;

namespace NorlaNia {
    public class FolderGameScreen : MonoBehaviour
    {
        [SerializeField]
        private Flowchart flowchart;

        [SerializeField]
        private string associatedBlock;

        public virtual string AssociatedBlock
        {
            get { return associatedBlock; }
        }

        private FolderGameRoot fgr;
        protected FolderGameRoot FolderGameRoot
        {
            get
            {
                return fgr ? fgr : fgr = GetComponentInParent<FolderGameRoot>();
            }
        }

        public Flowchart Flowchart
        {
            get
            {
                if (flowchart)
                {
                    return flowchart;
                }

                // Fallback when no flowchart is assigned: a root-level object named
                // FolderCharacterDialog; if it is absent, go is null and this returns null.
                var go = GameObject.Find("/FolderCharacterDialog");
                flowchart = go?.GetComponent<Flowchart>();
                return flowchart;
            }
        }

        public bool Animating { get; protected set; }

        public virtual void DismissScreen(bool animate = true)
        {
            gameObject.SetActive(false);
        }

        public virtual void PresentScreen(bool animate = true)
        {
            gameObject.SetActive(true);

            // The hint is consumed here, so only one presentation skips its block.
            if (FolderGameRoot.HintDontExecute)
            {
                FolderGameRoot.HintDontExecute = false;
                return;
            }

            if (!string.IsNullOrEmpty(AssociatedBlock))
            {
                Flowchart.ExecuteBlock(AssociatedBlock);
            }
        }

        public virtual bool ScreenEnabled { get; set; } = true;
    }

}
