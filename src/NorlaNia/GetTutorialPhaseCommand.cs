using Fungus;
using ZalnoFen.Types;
using UnityEngine;

namespace NorlaNia {
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class GetTutorialPhaseCommand : Command {
		/// <summary>
		/// The field is not read here; the command only continues.
		/// </summary>
		[SerializeField]
		private StringVar destination;

		public override void OnEnter() {
			// we don't do anything with it ourselves. whatever is checking our variables
			// should be in control of itself
			Continue();
		}
	}
}
