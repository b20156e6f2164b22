/*
 * Component with one public method whose empty body does nothing.
 */
using Steamworks;
using UnityEngine;

public class BullshitPuzzleRotator : MonoBehaviour
{
		public void DoTheFuckingRotation()
		{
		}
}
