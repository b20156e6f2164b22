/*
 * Runs the puzzle scene. Awake initializes each PuzzleRoot, grants the unlocks tied to finished
 * puzzles and shows the first unfinished puzzle. The puzzles sit side by side on a scroller that
 * is shifted by PuzzleOffset per index, and the arrow buttons change puzzle behind a curtain
 * transition. Pieces read Blocking before they allow a drag. It is true while the buttons are
 * disabled or the Fungus flowchart is running blocks.
 */
using Fungus;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia
{
    public class PuzzleHelper : MonoBehaviour
    {
        public const float PuzzleOffset = -15f;
        [SerializeField]
        private Flowchart flowchart=null;
        [SerializeField]
        private NorlaNiaDataStore dataStore = null;
        [SerializeField]
        private PuzzleRoot[] puzzles = null;
        [SerializeField]
        private Transform scrollerRoot = null;
        [SerializeField]
        private CanvasGroup buttonRoot = null;
        [SerializeField]
        private Button previousButton = null;
        [SerializeField]
        private Button nextButton = null;
        [SerializeField]
        private SimpleCurtains simpleCurtains = null;

        private int currentIdx = 0;
        private int maxIdx = 0;

        public bool Blocking
        {
            get
            {
                // The setter only changes button interactivity; a running flowchart counts as
                // blocking but cannot be cleared here.
                return !buttonRoot.interactable || flowchart.HasExecutingBlocks();
            }
            set
            {
                buttonRoot.interactable = !value;
            }
        }

        private float ScrollerX
        {
            get
            {
                return scrollerRoot.localPosition.x;
            }
            set
            {
                Vector3 final = scrollerRoot.localPosition;
                final.x = value;
                scrollerRoot.localPosition = final;
            }
        }

        private void Awake()
        {
            for (int i = 0; i < puzzles.Length; i++)
                puzzles[i].Initialize();
            // Indexes 0 and 1 are read directly, so the array needs at least two puzzles.
            if (puzzles[0].Complete)
                dataStore.UnlockNinthStreet();
            if (puzzles[1].Complete)
                dataStore.MarkPortraitUnlocked(CollectibleCharacter.Clancy);
            int idx;
            // Picks the first unfinished puzzle. When every puzzle is complete the loop ends with
            // idx equal to the length, and the last puzzle is picked. maxIdx decides whether the
            // next arrow is shown.
            for(idx = 0; idx < puzzles.Length; idx++)
            {
                if (!puzzles[idx].Complete)
                {
                    maxIdx = currentIdx = idx;
                    break;
                }
            }
            if(idx == puzzles.Length)
                maxIdx = currentIdx = puzzles.Length - 1;
            // Each puzzle sits 15 units left of the one before it; for example, index 2 puts the
            // scroller at x = -30.
            ScrollerX = PuzzleOffset * currentIdx;
            CheckArrowState();
        }

        public void PuzzleNowComplete(int index, PuzzleRoot root)
        {
            // Puzzles 0 and 1 run their own completion blocks, puzzle 2 runs the win block, and
            // any other index runs none.
            if (index == 0)
                flowchart.ExecuteBlock("CompletedPuzz1");
            if (index == 1)
                flowchart.ExecuteBlock("CompletedPuzz2");
            else if (index == 2)
                flowchart.ExecuteBlock("YouWin");
		}

        private void CheckArrowState()
        {
            previousButton.gameObject.SetActive(currentIdx != 0);
            nextButton.gameObject.SetActive(currentIdx < maxIdx);
		}

        private void GoToNextPuz(int delta)
        {
            StartCoroutine(DoNextPuzzAsync(delta));
		}

        private IEnumerator DoNextPuzzAsync(int delta)
        {
            // Leaves without moving when input is already blocked, so a click during a transition
            // is ignored.
            if (Blocking)
                yield break;

            Blocking = true;
            simpleCurtains.RunSequence(0.1f);
            Debug.Log("Sequence cued!");
            while (!simpleCurtains.CurtainsDown)
                yield return null;
            Debug.Log("Curtains signaled down!");

            // The scroller moves only after the curtains report down, which hides the switch.
            // Input stays blocked until the curtains report up.
            currentIdx += delta;
            scrollerRoot.LeanSetLocalPosX(PuzzleOffset * currentIdx);
            CheckArrowState();

            while(simpleCurtains.CurtainsDown)
                yield return null;
            Debug.Log("Curtains signaled up!");

            Blocking = false;
        }

        public void PreviousClicked()
        {
            if (!Blocking && currentIdx > 0)
                GoToNextPuz(-1);
        }
        public void NextClicked()
        {
            if (!Blocking && currentIdx < (puzzles.Length - 1))
                GoToNextPuz(1);
        }

        public void DoExit()
        {
            flowchart.ExecuteBlock("Exit");
        }

        public void LeaveToTrolleyDestination()
        {
            // Changes scene only when the state machine holds a long travel destination; otherwise
            // it logs a warning and stays.
            if (!string.IsNullOrEmpty(NorlaNiaStateMachine.Instance.LongTravelDestination))
                NorlaNiaGameScene.Instance.DoSoftSceneChange(NorlaNiaStateMachine.Instance.LongTravelDestination, false);
            else
                Debug.LogWarning("No long travel destination scene to return to!!");
        }
    }
}
