/*
 * A marker component whose only effect is to require a BoxCollider2D on its object.
 */
using UnityEngine;

namespace NorlaNia
{
	[RequireComponent(typeof(BoxCollider2D))]
	public class DatingSimCursorZone : MonoBehaviour
	{
	}
}
