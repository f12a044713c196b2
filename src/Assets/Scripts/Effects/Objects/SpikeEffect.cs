/*
 * Spawns a row of hidden spikes along the object's forward axis on Start, then reveals them one
 * after another, each animated with a height curve.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpikeEffect : MonoBehaviour
{
	public GameObject spikePrefab;
	public int spikes = 5;
	public float length = 3f;
	public float delay = 0.2f;
	public float duration = 0.5f;
	public float xVariance = 0.1f;
	public float yRotVariance = 10f;

	private void Start()
	{
		for(int i = 0; i < spikes; i++)
		{
			// Spaces the spikes evenly, starting one step out: 5 spikes over length 3 sit at 0.6,
			// 1.2, 1.8, 2.4 and 3.0.
			float spikeOffset = (i + 1) * length / spikes;
			var position = transform.position + spikeOffset * transform.forward;
			GameObject spike = Instantiate(spikePrefab, position, Quaternion.identity);
			// Each spike stays inactive until its delay has passed.
			spike.SetActive(false);
			spike.transform.parent = transform;
			spike.transform.rotation = transform.rotation * Quaternion.Euler(0, UnityEngine.Random.Range(-yRotVariance, yRotVariance), 0);
			spike.transform.Translate(UnityEngine.Random.Range(-xVariance, xVariance), 0, 0, Space.Self);

			// Spike i waits i times delay, so the first spike has no delay.
			float spikeDelay = i * delay;
			StartCoroutine(AnimateSpike(spikeDelay, spike));
		}
	}

	private IEnumerator AnimateSpike(float delay, GameObject go)
	{
		yield return new WaitForSeconds(delay);

		go.SetActive(true);

		// The curve runs from -1 at time 0 to 0 at time 1.
		AnimationCurve heightCurve = AnimationCurve.Linear(0, -1f, 1f, 0);
		StartCoroutine(Utils.TranslateGameObject(go, go.transform.position, go.transform.position, heightCurve, null, duration));
	}
}
