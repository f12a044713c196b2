/*
 * Attaches a child particle system from a prefab and plays it while this object's
 * CharacterMovement2 is moving. Awake creates the child at an offset from the object. OnEnable and
 * OnDisable subscribe to and unsubscribe from the movement's stop and start events. After a stop,
 * ClearParticles waits half of the system's duration and then marks the leftover particles to be
 * cleared on the next start.
 */
using UnityEngine;
using System.Collections;
using Lean.Pool;

public class WalkParticles : MonoBehaviour
{
	public GameObject particlePrefab;
	public Vector3 offset;
	private ParticleSystem ps;
	private CharacterMovement2 movement;
	private bool clearOnStart;

	private void Awake()
	{
		movement = GetComponent<CharacterMovement2>();
		if(movement == null)
		{
			Debug.LogError("No movement script attached!");
			return;
		}

		GameObject go = Instantiate(particlePrefab, transform.position, Quaternion.identity);

		if(go == null)
		{
			return;
		}

		go.transform.position = transform.position + offset;
		go.transform.parent = transform;
		ps = go.GetComponent<ParticleSystem>();
	}

	private void OnDisable()
	{
		if(movement != null)
		{
			// Unsubscribing here keeps a disabled object from reacting to movement events.
			movement.OnStop -= OnMovementStopListener;
			movement.OnStartMove -= OnStartMoveListener;
		}
		if(ps != null)
		{
			ps.Stop();
		}
	}

	private void OnEnable()
	{
		if(movement != null)
		{
			movement.OnStop += OnMovementStopListener;
			movement.OnStartMove += OnStartMoveListener;
		}
	}

	public void Play()
	{
		if(ps == null)
		{
			return;
		}
		if(ps.isPlaying)
		{
			return;
		}
		if(clearOnStart)
		{
			ps.Clear();
		}
		ps.Play();
	}

	public void Stop()
	{
		if(ps == null)
		{
			return;
		}
		if(!ps.isPlaying)
		{
			return;
		}
		ps.Stop();
		StartCoroutine(ClearParticles());
	}

	void OnMovementStopListener()
	{
		if(ps == null)
		{
			return;
		}
		ps.Stop();
		StartCoroutine(ClearParticles());
	}

	void OnStartMoveListener()
	{
		if(ps == null)
		{
			return;
		}
		// Cancels a pending ClearParticles so that a quick restart does not mark the new run for
		// clearing.
		StopAllCoroutines();
		ps.Play();
		if(clearOnStart)
		{
			ps.Clear();
		}
		clearOnStart = false;
	}

	IEnumerator ClearParticles()
	{
		if(ps == null)
		{
			yield break;
		}

		// With a 2-second system, clearOnStart is set 1 second after the stop.
		yield return new WaitForSeconds(ps.duration * 0.5f);
		clearOnStart = true;
	}
}
