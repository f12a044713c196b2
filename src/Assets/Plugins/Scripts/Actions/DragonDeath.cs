/*
 * Plays a dragon's death when its character dies. It stops the dragon's sounds, fires an animation
 * trigger and a 3D death sound, optionally waits, spawns a particle prefab and then deactivates
 * the object. The death listener is attached only while the component is enabled.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;
using Extensions;

public class DragonDeath : MonoBehaviour
{
	private Character ch;
	public Animator animator;
	public GameObject deathPsPrefab;
	public float puffDelay;
	public AnimationParameters animationTrigger = AnimationParameters.KOTrigger;
	
	// Use this for initialization
	void Awake ()
	{
		ch = GetComponent<Character>();
		if (ch == null)
		{
			Debug.LogError("No character attached!");
		}
		
		if (animator == null)
		{
			Debug.LogError("No animator attached!");
		}
	}
	
	void OnEnable ()
	{
		// Uses the character found in Awake, which runs before the first OnEnable.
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
		MasterAudio.StopAllSoundsOfTransform(transform);
		animator.Set(animationTrigger);
		MasterAudio.PlaySound3DAtVector3(AudioParameters.DragonDeath, transform.position);
		
		// A zero or negative delay skips the wait, so the puff spawns in the same frame as the
		// sound.
		if (puffDelay > 0)
		{
			yield return new WaitForSeconds(puffDelay);
		}
		
		if (deathPsPrefab != null)
			Instantiate(deathPsPrefab, transform.position, deathPsPrefab.transform.rotation);

		// Deactivating also runs OnDisable, which removes the death listener.
		gameObject.SetActive(false);
	}
}
