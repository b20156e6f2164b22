/*
 * Uses brush objects as a counter: InitializeFor(3) activates the first three brushes, and each
 * FoundOne call hides the last brush still active.
 */
using System.Linq;
using UnityEngine;

namespace NorlaNia
{
	public class ArtDealerUI : MonoBehaviour
	{
		[SerializeField] private CanvasGroup canvasGroup;
		[SerializeField] private GameObject[] brushes;

		public void InitializeFor(int count)
		{
			for (int i = 0; i < brushes.Length; i++)
			{
				brushes[i].SetActive(i < count);
			}
		}
		public void FoundOne()
		{
			var brush = brushes.LastOrDefault(b => b.activeSelf);
			if (brush) brush.SetActive(false);
		}
	}
}
