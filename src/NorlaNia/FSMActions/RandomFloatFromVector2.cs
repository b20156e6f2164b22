/*
 * Writes a random float between range.x and range.y to a Float variable on entry and, with
 * everyFrame, again each frame; Reset sets the range to 0..1.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace NorlaNia.FSMActions
{
	[ActionCategory(ActionCategory.Math)]
	[Tooltip("Sets a Float Variable to a random value between Vector2.x and Vector2.y.")]
	public class RandomFloatFromVector2 : FsmStateAction
	{
		[RequiredField]
        public FsmVector2 range;
        
		[RequiredField]
		[UIHint(UIHint.Variable)]
		public FsmFloat storeResult;

		public bool everyFrame;

		public override void Reset()
		{
			this.range = new Vector2(0.0f, 1.0f);
			this.storeResult = null;
		}

		public override void OnEnter()
		{
			Select();
			
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			if (everyFrame)
			{
				Select();
			}
		}

		void Select()
		{
			// The float overload of Random.Range is used, so either end can be returned.
			storeResult.Value = UnityEngine.Random.Range(range.Value.x, range.Value.y);
		}
	}
}
