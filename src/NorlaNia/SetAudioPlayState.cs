/*
 * PlayMaker action that starts or stops the AudioSource on a target GameObject to match
 * playingState, optionally repeating this every frame. It calls Play or Stop only when the current
 * state differs, so a clip that is already playing is not restarted.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace NorlaNia
{
    [ActionCategory(ActionCategory.Audio)]
    [Tooltip("Sets the playing state of the AudioSource component on a Game Object.")]
    public class SetAudioPlayState : ComponentAction<AudioSource>
    {
        [RequiredField]
        [CheckForComponent(typeof(AudioSource))]
        public FsmOwnerDefault gameObject;

        public FsmBool playingState;
        
        public bool everyFrame;

        public override void Reset()
        {
            gameObject = null;
            playingState = false;
            everyFrame = false;
        }
        
        public override void OnEnter()
        {
            DoSetPlayState();
            
            // With everyFrame set, the action stays active and OnUpdate keeps enforcing the state,
            // for example restarting audio that has finished.
            if (!everyFrame)
            {
                Finish();
            }
		}

        public override void OnUpdate()
        {
            DoSetPlayState();
        }
        
        void DoSetPlayState()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            // UpdateCache refreshes the cached AudioSource for go. When it returns false, nothing
            // is changed.
            if (UpdateCache(go))
            {
                if (audio.isPlaying && !playingState.Value)
                {
                    audio.Stop();
                }
                else if (!audio.isPlaying && playingState.Value)
                {
                    audio.Play();
                }
            }
        }
    }
}
