/*
 * Shows a weapon trail for a set time and then spawns a hit prefab aimed at a target. Show cancels
 * any running sequence before it starts a new one. Awake hides the trail until the sequence
 * enables it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FxWeapon : MonoBehaviour
{
	public GameObject hitPrefab;
	private TrailRenderer trailRenderer;

	private void Awake()
	{
		trailRenderer = GetComponent<TrailRenderer>();
		if(trailRenderer == null)
		{
			Debug.LogError("No TrailRenderer component found!");
		}

		trailRenderer.enabled = false;
	}

	public void Show(float delay, float duration, Vector3 target)
	{
		if(trailRenderer == null) return;

		StopAllCoroutines();
		StartCoroutine(ShowEffects(delay, duration, target));
	}

	private IEnumerator ShowEffects(float delay, float duration, Vector3 target)
	{
		// Setting time to 0 and then waiting one frame drops old trail points before the trail's
		// lifetime is restored.
		trailRenderer.time = 0;

		yield return null;

		trailRenderer.time = duration;

		if(delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}

		trailRenderer.enabled = true;

		yield return new WaitForSeconds(duration);

		trailRenderer.enabled = false;

		Vector3 dir = target - transform.position;
		Quaternion rot = Quaternion.LookRotation(dir);
		rot *= Quaternion.Euler(new Vector3(90, 0, 0));

		if(hitPrefab != null)
		{
			Instantiate(hitPrefab, transform.position, rot);
		}
	}
}
