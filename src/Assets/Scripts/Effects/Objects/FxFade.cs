/*
 * Fades the materials of this object (when fadeSelf is set) and of each listed root's renderers,
 * each after its own delay. It can destroy the object once duration has passed. Start gathers the
 * materials, and Effect then starts one Fade coroutine per material and waits out the full
 * duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FxFade : MonoBehaviour
{
	public bool noRandom;
	public bool useTintMaterial;
	public bool fadeSelf;
	public bool destroyGo;
	public float duration = 5f;
	public float minFadeDelay = 1f;
	public float maxFadeDelay = 2f;
	public List<GameObject> fadeObjects = new List<GameObject>();
	private List<Material> fadeMaterials = new List<Material>();

	private void Start( )
	{
		if(fadeSelf)
		{
			foreach(var child in GetComponentsInChildren<Renderer>())
			{
				fadeMaterials.AddRange(child.materials);
			}
		}

		foreach(var root in fadeObjects)
		{
			foreach(var child in root.GetComponentsInChildren<Renderer>())
			{
				fadeMaterials.AddRange(child.materials);
			}
		}

		StartCoroutine(Effect());
	}

	private IEnumerator Effect()
	{
		float delay = minFadeDelay;
		foreach(var mat in fadeMaterials)
		{
			if(noRandom)
			{
				delay = minFadeDelay;
			}
			else
			{
				delay = Random.Range(minFadeDelay, maxFadeDelay);
			}
			// Each fade runs for the part of duration left after its delay, so with duration 5 and
			// delay 1.5 the fade lasts 3.5 seconds and every fade ends at the same total time.
			StartCoroutine(Fade(mat, delay, duration - delay));
		}

		yield return new WaitForSeconds(duration);

		if(destroyGo)
		{
			Destroy(gameObject);
		}
	}

	private IEnumerator Fade(Material mat, float delay, float duration)
	{
		if(delay > 0)
			yield return new WaitForSeconds(delay);
		if(useTintMaterial)
			StartCoroutine(Utils.FadeTint(mat, duration));
		else
			StartCoroutine(Utils.FadeAlpha(mat, duration, 0));
	}
}
