/*
 * A clickable that awards a puzzle piece and then disables itself once the piece is recorded as
 * found. CheckCanFind runs on enable, every frame, and after each click. It turns off both the
 * collider and this component once the data store reports the piece found and the splat is no
 * longer running for it. This lets the splat finish first, and once disabled, Update stops
 * polling.
 */
using UnityEngine;

namespace NorlaNia
{
    public class EnvironmentPuzzleAction: EnvironmentAction
    {
        [SerializeField]
        private int puzzlePieceID;

        private Collider2D collider2D;

        protected virtual void OnEnable()
        {
            this.CheckCanFind();
        }

        private Collider2D Collider2D
        {
            get
            {
                if (!this.collider2D)
                {
                    this.collider2D = this.GetComponent<Collider2D>();
                }
                return this.collider2D;
            }
        }

        private void CheckCanFind()
        {
            // Once either is off, there is nothing left to switch off.
            if (!this.Collider2D.enabled || !this.enabled)
            {
                return;
            }
            if (puzzlePieceID > 0 && NorlaNiaDataStore.Instance.FoundPuzzlePiece(this.puzzlePieceID) && !PuzzleGetSplat.Instance.IsRunningFor(this.puzzlePieceID))
            {
                this.Collider2D.enabled = this.enabled = false;
            }
        }

        protected void Update() 
        {
            this.CheckCanFind();
        }

        protected override void OnMouseUpAsButton()
        {
            if (!this.SomethingIsRunning)
            {
                if (this.puzzlePieceID > 0)
                {
                    PuzzleGetSplat.Instance.RunFor(this.transform, this.puzzlePieceID);
                    this.CheckCanFind();
                }
            }
        }
    }
}
