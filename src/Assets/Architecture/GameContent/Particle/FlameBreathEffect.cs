/*
 * Places and times a breath effect on the acting character. CreateEffect finds a child transform
 * of the actor by path, snaps to its position and rotation, parents itself there and schedules
 * StopParticles. StopParticles stops every cached particle system after the skill duration, then
 * stops this object's sounds after a further audio delay. The particle systems are cached in
 * Awake, so they must exist when the object wakes.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class FlameBreathEffect : SkillEffect
{
	[SerializeField]
	private bool actorRotation;
	[SerializeField]
	private bool postDelayInWorld;
	[SerializeField]
	private bool playSfx;
	[SerializeField]
	private AudioParameters sfx;
	[SerializeField]
	private float audioDelay;
	/// <summary>
	/// Filled in Awake; GetComponentsInChildren also returns a system on this object itself.
	/// </summary>
	private ParticleSystem[] particleSystems;
	public float postDelay = 1f;
	[HideInInspector]
	public string effectTransform;
	
	public FlameBreathEffect()
	{
		this.postDelay = 1f;
	}
	
	private void Awake()
	{
		this.particleSystems = base.GetComponentsInChildren<ParticleSystem>();
	}
	
	public override void CreateEffect()
	{
		if (this.actor == null)
		{
			this.Stop();
			return;
		}
		// A path that is not found leaves the effect unplaced and schedules no stop.
		Transform effectParent = this.actor.transform.Find(this.effectTransform);
		if (effectParent == null)
		{
			return;
		}
		base.transform.position = effectParent.position;
		if (this.actorRotation)
		{
			base.transform.rotation = this.actor.transform.rotation;
		}
		else
		{
			base.transform.rotation = effectParent.rotation;
		}
		base.transform.parent = effectParent;
		// StartCoroutine runs StopParticles up to its first yield at once, so with
		// postDelayInWorld the parent set just above is replaced by the actor's root before this
		// call returns.
		base.StartCoroutine(this.StopParticles(this.duration));
		// The stop uses the duration as it was; only afterwards is duration extended, so with
		// duration 2 and postDelay 1 the particles stop at 2 and duration becomes 3.
		this.duration += this.postDelay;
		if (this.playSfx)
		{
			MasterAudio.PlaySound3DFollowTransform(this.sfx, base.transform, 1f, new float?(), 0f, null, false, false);
		}
	}

	private System.Collections.IEnumerator StopParticles(float delay)
	{
		if (this.postDelayInWorld && this.actor != null)
		{
			base.transform.parent = this.actor.transform.root;
		}
		yield return new WaitForSeconds(delay);
		ParticleSystem[] systems = this.particleSystems;
		for (int i = 0; i < systems.Length; i++)
		{
			ParticleSystem particleSystem = systems[i];
			particleSystem.Stop();
		}
		if (this.playSfx)
		{
			yield return new WaitForSeconds(this.audioDelay);
			MasterAudio.StopAllSoundsOfTransform(base.transform);
		}
		yield break;
	}
}
