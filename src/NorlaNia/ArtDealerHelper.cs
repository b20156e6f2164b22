/*
 * Exposes the attached PlayMaker FSM's "round" int and "showingOriginal" bool as typed properties,
 * and maps the current round to one of the serialized forgery frame colliders. The FSM component
 * is looked up once and then cached.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace NorlaNia
{
	public class ArtDealerHelper : MonoBehaviour
	{
		[SerializeField] private ArtDealerMagnifier magnifier;
		[SerializeField] private BoxCollider2D[] forgeryFrames;
		[SerializeField] private Animator garyAnimator;
		private PlayMakerFSM PlayMakerFSM
		{
			get
			{
				if (!playMakerFSM) return playMakerFSM = GetComponent<PlayMakerFSM>();
				else return playMakerFSM;
			}
		}
		private PlayMakerFSM playMakerFSM;
		private int Round
		{
			get
			{
				return PlayMakerFSM.GetIntValue("round");
			}
			set
			{
				PlayMakerFSM.FsmVariables.GetFsmInt("round").Value = value;
			}
		}
		private bool ShowingOriginal
		{
			get
			{
				return PlayMakerFSM.FsmVariables.GetFsmBool("showingOriginal").Value;
			}
			set
			{
				PlayMakerFSM.FsmVariables.GetFsmBool("showingOriginal").Value = value;
			}
		}
		private BoxCollider2D RoundFrame
		{
			get
			{
				// Rounds count from 1, so round 1 picks forgeryFrames[0]; round 0 or a round past
				// the array's end gives null instead of throwing.
				var relativeRound = Round - 1;
				if (relativeRound >= 0 && relativeRound < forgeryFrames.Length)
				{
					return forgeryFrames[relativeRound];
				}
				else return null;
			}
		}
	}
}
