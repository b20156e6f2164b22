/*
 * Switches a singer between a choir track and a solo track. The Cut methods flip one flag and the
 * animator's "Solo" bool, and Update tweens the two audio sources' volumes toward 1 for the active
 * track and 0 for the other. BonkDone clears the game FSM's "incorrectAccumulator" float.
 */
using UnityEngine;

namespace NorlaNia
{
	public class GleeClubSinger : MonoBehaviour
	{
		public const float TWEEN_TIME = .5f;
		public static readonly int SOLO_PARAM_ID = Animator.StringToHash("Solo");

		[SerializeField] private PlayMakerFSM gameFSM;
		[SerializeField] private AudioSource choirSource;
		[SerializeField] private AudioSource soloSource;
		[SerializeField] private Animator animator;

		private bool inChoir = true;
		public bool InSolo
		{
			get
			{
				return !inChoir;
			}
		}
		public bool InChoir
		{
			get
			{
				return inChoir;
			}
		}

		private float SoloVolumeTarget
		{
			get
			{
				return InSolo ? 1 : 0;
			}
		}
		private float ChoirVolumeTarget
		{
			get
			{
				return InChoir ? 1 : 0;
			}
		}

		public void BonkDone()
		{
			var fsmVariables = gameFSM.FsmVariables;
			var incorrectAccumulator = fsmVariables.FindFsmFloat("incorrectAccumulator");
			incorrectAccumulator.Value = 0;
		}

		public void CutToSoloTrack()
		{
			// Returning early on a repeat call leaves the flag and the animator parameter
			// untouched.
			if (InSolo) return;

			inChoir = false;
			animator.SetBool(SOLO_PARAM_ID, InSolo);
		}
		public void CutToChoirTrack()
		{
			if (InChoir) return;

			inChoir = true;
			animator.SetBool(SOLO_PARAM_ID, InSolo);
		}

		public void Update()
		{
			// Because this runs every frame with pitch held at 1, each volume eases over
			// TWEEN_TIME seconds, so a cut crossfades instead of jumping.
			iTween.AudioUpdate(choirSource.gameObject, ChoirVolumeTarget, 1f, TWEEN_TIME);
			iTween.AudioUpdate(soloSource.gameObject, SoloVolumeTarget, 1f, TWEEN_TIME);
		}
	}
}
