/*
 * Awake collects every active descendant except the root, and Start throws each one from the
 * object's position toward a random point within partDistance, using the curves and speed.
 */
using UnityEngine;
using System.Collections.Generic;

public class BarrelExplosion : MonoBehaviour
{
	public AnimationCurve throwCurve;
	public AnimationCurve throwHeightCurve;
	List<GameObject> explosionParts = new List<GameObject>();
	public float partDistance = 2f;
	
	public float speed = 1f;

	void Awake()
	{
		foreach(Transform child in GetComponentsInChildren<Transform>())
		{
			if(child == transform)
				continue;
			explosionParts.Add(child.gameObject);
		}
	}

	void Start()
	{
		foreach(GameObject part in explosionParts)
		{
			// insideUnitCircle lies in the XY plane, so z stays 0; for example (0.5, -0.25) times
			// 2 gives a target 1 unit left and 0.5 up.
			Vector3 randomCircle = (Vector3) Random.insideUnitCircle * partDistance;
			StartCoroutine(Utils.AnimateThrowGameObject(part, transform.position, transform.position - randomCircle, 0f, speed, throwCurve, throwHeightCurve, 0.5f, 1f, 1f, true, 0.5f));
		}
	}
}
