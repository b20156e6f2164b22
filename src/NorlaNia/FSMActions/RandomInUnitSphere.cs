/*
 * Stores a random point inside a sphere of the given radius and finishes at once; the unit-sphere
 * sample is scaled, so radius 3 keeps results within 3 of the origin.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace NorlaNia.FSMActions
{
	[ActionCategory(ActionCategory.Math)]
	[Tooltip("Creates a random Vector3 inside a unit sphere")]
	public class RandomInUnitSphere : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		public FsmVector3 storeResult;
        
        public FsmFloat radius = 1f;

		public override void Reset()
		{
			storeResult = null;
		}

		public override void OnEnter()
		{

			if (storeResult != null) 
			{
                storeResult.Value = UnityEngine.Random.insideUnitSphere * radius.Value;
            }
			
			Finish();
		}
	}
}
