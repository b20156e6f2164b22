/*
 * Tracks whether a target has been found and whether an object on layer "Special1" is inside its
 * trigger collider. Setting Found also marks a linked target and plays the "Found" animation. When
 * a target that is already found is enabled, it shows its check sprite statically instead of
 * animating.
 */
using UnityEngine;
using NaughtyAttributes;

namespace NorlaNia
{
	[RequireComponent(typeof(Collider2D))]
	public class ArtDealerTarget : MonoBehaviour
	{
		private Collider2D collider2D;
		private Collider2D Collider2D
		{
			get
			{
				if (!collider2D) return collider2D = GetComponent<Collider2D>();
				else return collider2D;
			}
		}
		[SerializeField] protected ArtDealerTarget associatedTarget;
		[SerializeField] private Sprite checkSprite;

		private Animator animator;
		private SpriteRenderer spriteRenderer;

		private Animator Animator
		{
			get
			{
				if (!animator) return animator = GetComponent<Animator>();
				else return animator;
			}
		}
		private SpriteRenderer SpriteRenderer
		{
			get
			{
				if (!spriteRenderer) return spriteRenderer = GetComponent<SpriteRenderer>();
				else return spriteRenderer;
			}
		}

		private bool found;
		[ShowNativeProperty]
		public bool Found
		{
			get
			{
				return found;
			}
			set
			{
				found = value;
				// The linked target's field is written directly rather than through its property,
				// so its animation does not play and its own link is not followed, even when two
				// targets point at each other.
				if (associatedTarget) associatedTarget.found = value;
				// The trigger fires only for true on an enabled component; a disabled target picks
				// up its found state in OnEnable instead.
				if (value && enabled) Animator.SetTrigger("Found");
			}
		}
		[ShowNativeProperty]
		public bool MouseOver { get; private set; }

		private void Awake()
		{
			
		}

		private void OnEnable()
		{
			if (Found)
			{
				// With the animator off, the check sprite set next stays in place instead of being
				// driven by animation.
				Animator.enabled = false;
				SpriteRenderer.sprite = checkSprite;
			}
			else
			{
				Animator.enabled = true;
			}
		}
		private void OnDisable()
		{
			// Clearing the flag here means a target enabled again later does not report a hover
			// left over from before.
			MouseOver = false;
		}

		private void OnTriggerEnter2D(Collider2D collision)
		{
			if (collision.gameObject.layer == LayerMask.NameToLayer("Special1"))
			{
				Debug.Log("Marking over " + name);
				MouseOver = true;
			}
		}

		private void OnTriggerExit2D(Collider2D collision)
		{
			if (collision.gameObject.layer == LayerMask.NameToLayer("Special1"))
			{
				Debug.Log("Marking exit " + name);
				MouseOver = false;
			}
		}
	}
}
