/*
 * Emits a burst of the particle system's maximum count and places the particles evenly on a
 * horizontal ring of the given radius. Each particle moves outward at the start speed.
 * CreateEffect runs this at once or after delay.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleRingEmitter : SimpleEffect
{
	public float delay;
	private ParticleSystem ps;
	public float radius = 0.5f;

	public override void CreateEffect()
	{
		if(delay > 0)
		{
			StartCoroutine(DelayEffect(delay));
		}
		else
		{
			Effect();
		}
	}

	private void Effect()
	{
		base.CreateEffect();

		ps = GetComponent<ParticleSystem>();
		var particles = new ParticleSystem.Particle[ps.maxParticles];

		ps.Emit(ps.maxParticles);
		int particleCount = ps.GetParticles(particles);

		for(int i = 1; i <= particleCount; i++)
		{
			// With 4 particles, i from 1 to 4 gives angles of 90°, 180°, 270° and 360°, so the
			// last particle lands at angle 0.
			float angle = i * Mathf.PI * 2 / particleCount;
			var circlePos = new Vector3(Mathf.Cos(angle) * radius, 0, Mathf.Sin(angle) * radius) + transform.position;

			var direction = (circlePos - transform.position).normalized;

			particles[i - 1].position = circlePos;
			particles[i - 1].velocity = direction * ps.startSpeed;
		}

		ps.SetParticles(particles, particleCount);
	}

	private IEnumerator DelayEffect(float delay)
	{
		yield return new WaitForSeconds(delay);
		Effect();
	}
}
