using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NorlaNia
{
	public class ArtDealerMagnifier : MonoBehaviour
	{
		[SerializeField] private Image rootImage;
		[SerializeField] private Animator xMark;
		[SerializeField] private Animator checkMark;
		[SerializeField] private Canvas canvas;

		public bool MarkRunning { get; private set; }
		public bool MovePaused { get; set; }
		public bool Visible
		{
			get
			{
				return rootImage.enabled;
			}
			set
			{
				// Keeps the system cursor and the magnifier mutually exclusive, so setting this
				// always toggles both.
				rootImage.enabled = value;
				// Hide the normal cursor while the magnifying glass is visible...
				if (CursorManager.Instance) CursorManager.Instance.Visible = !value;
			}
		}

		private void Awake()
		{
			// Starts hidden, which also makes sure the normal cursor is shown at scene load.
			Visible = false;
		}

		private void Update()
		{
			if (Visible && !MovePaused)
			{
				Vector2 localPoint;
				// Converts the mouse from screen space into canvas space so the magnifier follows
				// it under any canvas scaling or camera.
				RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, Input.mousePosition, canvas.worldCamera, out localPoint);
				transform.position = canvas.transform.TransformPoint(localPoint);
			}
		}

		public void XMarkNoAnim()
		{
			StartCoroutine(RunXMark());
		}

		public IEnumerator RunXMark()
		{
			// Callers can poll MarkRunning to wait until the X animation has fully played.
			MarkRunning = true;
			xMark.SetTrigger("Go");

			// Wait for the clip to enter play. Animator trigger doesn't update immediately :(
			while (xMark.GetCurrentAnimatorStateInfo(0).IsName("Wait")) yield return null;
			// Wait for the trigger to go back to waiting, that's the whole animation
			while (!xMark.GetCurrentAnimatorStateInfo(0).IsName("Wait")) yield return null;

			MarkRunning = false;
		}
	}
}
