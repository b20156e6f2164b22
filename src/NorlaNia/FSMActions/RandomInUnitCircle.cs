/*
 * Stores a random point inside a circle of the given radius and finishes at once; with radius 2
 * every result lies within 2 of the origin.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace NorlaNia.FSMActions
{
	[ActionCategory(ActionCategory.Math)]
	[Tooltip("Creates a random Vector2 inside a unit circle")]
	public class RandomInUnitCircle : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		public FsmVector2 storeResult;

        /// <summary>
        /// Reset leaves radius alone.
        /// </summary>
        public FsmFloat radius = 1f;

		public override void Reset()
		{
			storeResult = null;
		}

		public override void OnEnter()
		{

			if (storeResult != null) 
			{
                storeResult.Value = UnityEngine.Random.insideUnitCircle * radius.Value;
            }
			
			Finish();
		}
	}
}
