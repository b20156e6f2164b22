/*
 * Fungus command that starts the postcard behaviour's blur drop for a minigame through the base
 * class Run. The fade lasts fadeDuration seconds, 0.5 by default. If there is no postcard
 * instance, it logs an error and continues.
 */
using Fungus;
using ZalnoFen;
using ZalnoFen.Types;
using UnityEngine;
using UnityEngine.Serialization;

namespace NorlaNia
{
	[CommandInfo("_NorlaNia",
				 "Drop Blur for Game",
				 "Drops the blur at the start of a minigame.")]
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class DropBlurCommand : TerminableYieldCommand
	{
		[SerializeField]
		protected FloatData fadeDuration = new FloatData(0.5f);

		public override void OnEnter()
		{
			// postcard behaviour is required
			if (!PostcardBehaviour.Instance)
			{
				Debug.LogError("DropBlurCommand can't find postcard behaviour; passing!");
				Continue();
				return;
			}
			
			// run it, don't check for terminal
			Run(PostcardBehaviour.Instance.DropBlurForGame(fadeDuration.Value));
		}

		public override bool MayTerminate => false;
	}
}
