/*
 * Destroys this object, or its parent when destroyParent is set, on the first frame that the
 * attached particle system reports stopped.
 */
using UnityEngine;

public class DestroyParticleSystem : MonoBehaviour
{
	private ParticleSystem ps;
	public bool destroyParent;

	private void Awake( )
	{
		ps = GetComponent<ParticleSystem>();
		ps.playOnAwake = true;
	}

	private void Update()
	{
		if(!ps.isStopped)
		{
			return;
		}

		if(destroyParent)
		{
			Destroy(transform.parent.gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
