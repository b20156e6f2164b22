/*
 * Copies the scene's ambient light color from RenderSettings into an FSM color variable on
 * entering the state, and again on every update while everyFrame is set.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.RenderSettings)]
	[Tooltip("Gets the Ambient Light Color for the scene.")]
	public class GetAmbientLight : FsmStateAction
	{
		[RequiredField,UIHint(UIHint.Color)]
		public FsmColor ambientColor;
		public bool everyFrame;

		public override void Reset()
		{
			ambientColor = null;
			everyFrame= false;
		}

		public override void OnEnter()
		{
			DoGetAmbientColor();

			// Finishing here stops OnUpdate, so the value is read only once.
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoGetAmbientColor();
		}

		void DoGetAmbientColor()
		{
			ambientColor.Value = RenderSettings.ambientLight;
		}
	}
}
