/*
 * Tracks one puzzle's pieces. Initialize reveals as many pieces as the player has found and notes
 * whether the puzzle was already complete. CheckNowComplete tells the PuzzleHelper only about a
 * completion made after that point.
 */
using UnityEngine;

namespace NorlaNia
{
    public class PuzzleRoot : MonoBehaviour
    {
        public const int PiecesPerPuzzle = 16;
        [SerializeField]
        private int puzzleIndex = 0;
        [SerializeField]
        private NorlaNiaDataStore dataStore = null;
        [SerializeField]
        private PuzzleHelper helper = null;
        [SerializeField]
        private PuzzleGamePiece[] pieces = null;
        [SerializeField]
        private Sprite defaultSprite = null;

        private bool startedComplete = false;

        public Sprite DefaultSprite 
        { 
            get
            {
                return defaultSprite;
            }
        }
        public bool Complete
        {
            get
            {
                // True only when every piece is placed; an empty array yields true.
                bool final = true;
                for (int i = 0; i < pieces.Length; i++)
                    final = final && pieces[i].Placed;
                return final;
            }
        }

        public void CheckNowComplete()
        {
            if(Complete && !startedComplete)
                helper.PuzzleNowComplete(puzzleIndex, this);
        }

        public void Initialize()
        {
            // Found pieces are counted across all puzzles, 16 per puzzle in order. Example: with
            // index 1 and 20 found, the count starts at 16, so pieces order[0] to order[3] are
            // active (i + 16 < 20). With 16 or fewer found, the puzzle is hidden. startedComplete
            // stays true only if every piece was already placed.
            startedComplete = true;
            int totalPieceCount = dataStore.TotalPuzzlePiecesFound();
            int puzzleStartingCount = PiecesPerPuzzle * puzzleIndex;
            if (totalPieceCount > 0 && totalPieceCount > puzzleStartingCount)
            {
                int[] order = NorlaNiaDataStore.GetOrderForPuzzle(puzzleIndex);
                for (int i = 0; i < pieces.Length; i++)
                {
                    pieces[order[i]].gameObject.SetActive(i + puzzleStartingCount < totalPieceCount);
                    startedComplete = startedComplete && pieces[order[i]].Placed;
                }
            }
            else
                gameObject.SetActive(false);
        }
    }
}
