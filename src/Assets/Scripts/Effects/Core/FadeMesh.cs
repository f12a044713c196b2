/*
 * Fades every material on this object's renderers, including its children, to zero alpha after an
 * optional pre-delay. Materials are gathered in Start, and then one fade coroutine runs per
 * material.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FadeMesh : MonoBehaviour
{
	public float preDelay;
	public float duration = 1f;
	private List<Material> materials = new List<Material>();
	// Use this for initialization
	void Start( )
	{
		foreach(var child in GetComponentsInChildren<Renderer>())
		{
			materials.AddRange(child.materials);
		}

		StartCoroutine(Fade());
	}

	private IEnumerator Fade()
	{
		if(preDelay >= 0)
		{
			yield return new WaitForSeconds(preDelay);
		}

		foreach(var mat in materials)
		{
			StartCoroutine(Utils.FadeAlpha(mat, duration, 0));
		}
	}
}
