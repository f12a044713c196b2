/*
 * Adds particle shutdown to the placement done by SimpleEffect: after duration seconds it stops
 * the first particle system found in the object or its children.
 */
using System;
using UnityEngine;

public class ParticleEffect : SimpleEffect
{
	public bool destroy;
	/// <summary>
	/// Extra seconds between stopping emission and destroying the object, so emitted particles can
	/// fade out. Only used when destroy is true.
	/// </summary>
	public float waitForStop = 1f;
	private ParticleSystem ps;
	
	public override void CreateEffect()
	{
		base.CreateEffect();
		this.ps = base.GetComponentInChildren<ParticleSystem>();
		if (this.ps == null)
		{
			Debug.LogError("No particle system found!");
		}
		base.StartCoroutine(StopParticles());
	}
	
	private System.Collections.IEnumerator StopParticles()
	{
		yield return new WaitForSeconds(this.duration);
		this.ps.Stop();
		if (this.destroy)
		{
			yield return new WaitForSeconds(this.waitForStop);
			UnityEngine.Object.Destroy(base.gameObject);
		}
		yield break;
	}
}
