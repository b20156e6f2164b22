/*
 * Collects the ArtDealerTarget children once in Awake and answers questions about them as a group.
 * It reports whether the mouse world point is inside the group's box, whether every target is
 * found, and whether any enabled target animator is in the "CHECK-SR" state. It also picks the
 * target under the marker.
 */
using System.Linq;
using UnityEngine;

namespace NorlaNia
{
	[RequireComponent(typeof(BoxCollider2D))]
	public class ArtDealerTargetGroup : MonoBehaviour
	{
		private ArtDealerTarget[] targets;
		private Animator[] targetAnimators;
		private BoxCollider2D boxCollider2D;
		private BoxCollider2D BoxCollider2D
		{
			get
			{
				if (!boxCollider2D) return boxCollider2D = GetComponent<BoxCollider2D>();
				else return boxCollider2D;
			}
		}

		public bool MouseOver
		{
			get
			{
				return BoxCollider2D.OverlapPoint(NorlaNiaGameCamera.Instance.MouseWorldPoint);
			}
		}
		public bool AllFound
		{
			get
			{
				// A group with no targets counts as all found, because All over an empty array is
				// true.
				return targets.All(t => t.Found);
			}
		}
		public bool SomeoneIsAnimating
		{
			get
			{
				return targetAnimators.Any(a =>
				{
					// Found targets that were enabled already found have their animators turned
					// off, so they are skipped here.
					if (!a.enabled) return false;
					else
					{
						return a.GetCurrentAnimatorStateInfo(0).IsName("CHECK-SR");
					}
				});
			}
		}

		private void Awake()
		{
			targets = GetComponentsInChildren<ArtDealerTarget>();
			targetAnimators = targets.Select(t => t.GetComponent<Animator>()).ToArray();
		}

		public ArtDealerTarget GetTargetUnderMouse()
		{
			// When several targets overlap, an unfound one is preferred, then any hovered one;
			// with none hovered the result is null.
			var overTargets = targets.Where(t => t.MouseOver);
			var unresolvedTarget = overTargets.FirstOrDefault(t => !t.Found);
			if (unresolvedTarget) return unresolvedTarget;

			var resolvedTarget = overTargets.FirstOrDefault();
			if (resolvedTarget) return resolvedTarget;
			return null;
		}
	}
}
