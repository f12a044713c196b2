/*
 * Plays a timed sequence of effect prefabs at this object's position and then destroys the object.
 * One coroutine walks the entries sorted by delay and waits out the gap between consecutive delays
 * before it instantiates each prefab.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class EffectSpawn
{
	public GameObject effect;
	public float delay;
}

public class EffectSpawner : MonoBehaviour
{
	public List<EffectSpawn> effects = new List<EffectSpawn>();

	private void Start()
	{
		if(effects.Count <= 0)
		{
			Destroy(gameObject);
		}

		StartCoroutine(SpawnEffects());
	}

	private IEnumerator SpawnEffects()
	{
		IEnumerator<EffectSpawn> enumerator = effects.OrderBy(e => e.delay).GetEnumerator();
		enumerator.MoveNext();
		float delay = 0;
		while(enumerator.Current != null)
		{
			var newDelay = enumerator.Current.delay;
			// Delays count from the start, so entries at 0.5 and 1.2 wait 0.5 and then 0.7
			// seconds.
			yield return new WaitForSeconds(newDelay - delay);
			delay = newDelay;
			var prefab = enumerator.Current.effect;
			if(prefab != null)
			{
				GameObject.Instantiate(enumerator.Current.effect, transform.position + prefab.transform.position, prefab.transform.rotation);
			}
			if(!enumerator.MoveNext())
			{
				break;
			}
		}

		Destroy(gameObject);
	}

}
