/*
 * Gives a spawned ball a random sprite, copies its choice into the ball's PlayMaker FSM, and plays
 * a bump sound when the ball hits another ball. A static flag mutes bump sounds for all balls at
 * once. A per-frame flag keeps one collision between two balls from playing its sound twice.
 */
using UnityEngine;
using System.Linq;
using HutongGames.PlayMaker;

namespace NorlaNia
{
	public class ClawMachineJunkBall : MonoBehaviour
	{
		[SerializeField] private Sprite[] sprites;
		[SerializeField] private AudioClip[] bumpSounds;
		private string[] spriteNames;

		private AudioSource audioSource;
		private AudioSource AudioSource
		{
			get
			{
				if (!audioSource) return audioSource = GetComponent<AudioSource>();
				else return audioSource;
			}
		}

		private PlayMakerFSM fsm;
		private SpriteRenderer spriteRenderer;

		private PlayMakerFSM FSM
		{
			get
			{
				if (!fsm) return fsm = GetComponent<PlayMakerFSM>();
				else return fsm;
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

		/// <summary>
		/// Because the flag is static, MaskAllSFX on any ball mutes them all;
		/// ClawMachineNameResolver also sets it directly.
		/// </summary>
		public static bool SFXMasked { get; set; }

		public void MaskAllSFX()
		{
			SFXMasked = true;
		}

		public void UnmaskAllSFX()
		{
			SFXMasked = false;
		}

		private bool clickedThisFrame;
		protected void Update()
		{
			// Reset each frame so the ball can make a bump sound again on the next frame.
			clickedThisFrame = false;
		}

		public void Spawn()
		{
			if (spriteNames == null)
			{
				// The name list is built on first use from the serialized sprites and then reused.
				spriteNames = sprites.Select(sprite => sprite.name).ToArray();
			}
			Spawn(spriteNames);
		}
		public void Spawn(string[] validNames)
		{
			var spriteName = validNames[Random.Range(0, validNames.Length)];
			// A name with no matching sprite leaves the renderer with a null sprite.
			SpriteRenderer.sprite = sprites.FirstOrDefault(sprite => sprite.name == spriteName);
			FSM.FsmVariables.FindFsmString("selectedSpriteName").Value = spriteName;
			FSM.FsmVariables.FindFsmObject("selectedSprite").Value = spriteRenderer.sprite;
		}

		private void OnCollisionEnter2D(Collision2D collision)
		{
			var other = collision.collider.GetComponent<ClawMachineJunkBall>();
			if (other && !other.clickedThisFrame && !SFXMasked)
			{
				// Both balls are marked, so when the other ball gets its own collision callback,
				// it finds this ball already marked and stays silent.
				other.clickedThisFrame = clickedThisFrame = true;
				AudioSource.PlayOneShot(bumpSounds[Random.Range(0, bumpSounds.Length)], .7f);
			}
		}
	}
}
