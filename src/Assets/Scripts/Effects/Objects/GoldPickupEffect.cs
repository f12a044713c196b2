/*
 * Removes its object duration seconds after Start, with Start running as a coroutine.
 */
using UnityEngine;
using System.Collections;
using Lean.Pool;

public class GoldPickupEffect : MonoBehaviour
{
	public float duration = 2f;

	private IEnumerator Start()
	{
		yield return new WaitForSeconds(duration);
		Destroy(gameObject);
	}
}
