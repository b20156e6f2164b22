/*
 * RunAnimation slides this object's local z from 0 to 5 over half a second with quad ease-in-out,
 * holding x and y at zero.
 */
using System.Collections;
using System.Collections.Generic;
using ZalnoFen;
using UnityEngine;

public class FlexyZoomBehaviour : MonoBehaviour
{
	void Start()
	{
		
	}

	public void RunAnimation()
	{
		StartCoroutine(ChainedTweenAction());
	}

	private IEnumerator ChainedTweenAction()
	{
		// Yielding the tween's enumerator holds the coroutine until the tween ends.
		yield return LeanTween.value(LeanTween.tweenEmpty, (progress)=>{
			transform.localPosition = new Vector3(0,0,Mathf.Lerp(0, 5f, progress));
		}, 0, 1f, 0.5f)
			.setEase(LeanTweenType.easeInOutQuad).GetEnumerator();
	}
}
