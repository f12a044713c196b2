/*
 * Animates a floating label: over duration it offsets from its start position by a curve on Y and
 * by a random linear drift on Z, then destroys itself.
 */
using UnityEngine;
using System.Collections;
using Lean.Pool;
using DarkTonic.MasterAudio;

public class DamageLabelTweener : MonoBehaviour
{
	public float duration = 0.7f;
	public AnimationCurve posY = AnimationCurve.Linear(0, 0, 0, 0);
	public float minZ = -1;
	public float maxZ = 1;

	private void Start( )
	{
		StartCoroutine(Tween());
	}

	private IEnumerator Tween()
	{
		float elapsed = 0;
		float z = UnityEngine.Random.Range(minZ, maxZ);
		Transform tr = transform;
		Vector3 startPos = tr.position;
		while(elapsed < duration)
		{
			// At half of duration the offset is posY evaluated at 0.5 on Y and half of the chosen
			// z.
			float t = Mathf.Clamp01(elapsed / duration);
			Vector3 pos = Vector3.zero;
			pos.y = posY.Evaluate(t);
			pos.z = z * t;

			tr.localPosition = startPos + pos;

			yield return null;
			elapsed += Time.deltaTime;
		}

		Destroy(gameObject);
	}
}
