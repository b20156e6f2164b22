/*
 * Game-play state that starts the game scene through GameScene.Instance.Run on entry, except when
 * coming back from the options state, where the scene is left as it was.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using ZalnoFen;
using ZalnoFen.StateMachine;
using ZalnoFen.StateMachine.VN;
using UnityEngine;

namespace NorlaNia
{
    public class NorlaNiaGameState : VNGameState
    {
        [SerializeField]
        private RectTransform debugMenuRoot;

        public override IEnumerator Enter(IAsyncState lastState)
        {
            // Returning from options ends the coroutine at once, so Run is not called and the
            // scene is left untouched.
            if(lastState is NorlaNiaOptionsState)
            {
                yield break;
            }
            else
            {
                ActivateGameScene();
            }
        }

        public override bool ActivateGameScene()
        {
            return GameScene.Instance.Run();
        }

        public override void TransitionInto()
        {
            base.TransitionInto();
        }

        public override void Update()
        {
        }

        public void OnWinClicked()
        {
        }

        public void OnLoseClicked()
        {
        }

        protected override bool ShouldActivateOnEnter()
        {
            return base.ShouldActivateOnEnter();
        }
    }
}
