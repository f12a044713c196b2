/*
 * After an optional delay, scales the object along a linear curve from its current X scale to
 * targetScale over duration, using a shared utility.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FxScale : MonoBehaviour
{
	public float targetScale;
	public float duration;
	public float delay;

	// Use this for initialization
	void Start( )
	{
		StartCoroutine(Scale());
	}

	private IEnumerator Scale()
	{
		if(delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		yield return StartCoroutine(Utils.ScaleGameObject(gameObject, AnimationCurve.Linear(0, transform.localScale.x, 1f, targetScale), duration));
	}
}
