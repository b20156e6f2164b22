/*
 * Steps a selection through sprite and color pairs whose indices and counts live in the attached
 * PlayMaker FSM. Next and Previous move the color index. They move the sprite index and reset the
 * color when the color wraps, or when the current sprite appears in the FSM's "maskColorForIndex"
 * array.
 */
using UnityEngine;

namespace NorlaNia
{
	[RequireComponent(typeof(PlayMakerFSM))]
	public class CharacterCreatorCustomizeRoot : MonoBehaviour
	{
		private PlayMakerFSM fsm;
		private PlayMakerFSM FSM
		{
			get
			{
				if (!fsm) return fsm = GetComponent<PlayMakerFSM>();
				else return fsm;
			}
		}
		private object[] ColorMask
		{
			get
			{
				return FSM.FsmVariables.FindFsmArray("maskColorForIndex")?.Values;
			}
		}
		private int ColorCount
		{
			get
			{
				return FSM.GetIntValue("colorCount");
			}
		}
		private int ColorIndex
		{
			get
			{
				return FSM.GetIntValue("colorIndex");
			}
			set
			{
				FSM.FsmVariables.FindFsmInt("colorIndex").Value = value;
			}
		}
		private int SpriteCount
		{
			get
			{
				return FSM.GetIntValue("lineSpriteCount");
			}
		}
		private int SpriteIndex
		{
			get
			{
				return FSM.GetIntValue("spriteIndex");
			}
			set
			{
				FSM.FsmVariables.FindFsmInt("spriteIndex").Value = value;
			}
		}

		private bool CurrentSpriteMasked
		{
			get
			{
				// A sprite listed in the mask takes no color choice, so any step from it moves
				// straight to another sprite.
				return ColorMask != null && System.Array.IndexOf(ColorMask, SpriteIndex) != -1;
			}
		}

		public void Next()
		{
			var nextIndex = ColorIndex + 1;
			// Example with colorCount 3 and lineSpriteCount 5: color 2 on sprite 4 moves to color
			// 0 on sprite 0; on a masked sprite, even color 0 moves to color 0 on the next sprite.
			if (CurrentSpriteMasked || nextIndex >= ColorCount)
			{
				nextIndex = 0;
				SpriteIndex = (SpriteIndex + 1) % SpriteCount;
			}
			ColorIndex = nextIndex;
		}
		public void Previous()
		{
			var nextIndex = ColorIndex - 1;
			if (CurrentSpriteMasked || nextIndex < 0)
			{
				nextIndex = ColorCount - 1;
				// Adding SpriteCount before the modulo keeps the result non-negative, because in
				// C# -1 % 5 is -1; sprite 0 of 5 becomes 4.
				SpriteIndex = (SpriteCount + SpriteIndex - 1) % SpriteCount;
			}
			ColorIndex = nextIndex;
		}
	}
}
