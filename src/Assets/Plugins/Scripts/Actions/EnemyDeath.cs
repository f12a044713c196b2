/*
 * On its character's death, waits an optional delay, spawns a particle prefab at the enemy's
 * position with the prefab's own rotation, then deactivates the enemy.
 */
using UnityEngine;
using System.Collections;

public class EnemyDeath : MonoBehaviour
{
	private Character ch;

	public GameObject deathPsPrefab;
	public float preDelay;

	// Use this for initialization
	void Awake ()
	{
		ch = GetComponent<Character>();
	}
	
	void OnEnable ()
	{
		ch.OnCharacterDeath += OnCharacterDeathListener;
	}
	
	void OnDisable ()
	{
		ch.OnCharacterDeath -= OnCharacterDeathListener;
	}
	
	void OnCharacterDeathListener ()
	{
		StartCoroutine(Death());
	}
	
	IEnumerator Death ()
	{
		if (preDelay > 0)
		{
			yield return new WaitForSeconds(preDelay);
		}

		if (deathPsPrefab != null)
			Instantiate(deathPsPrefab, transform.position, deathPsPrefab.transform.rotation);

		// Deactivation triggers OnDisable, removing the death listener.
		gameObject.SetActive(false);
	}
}
