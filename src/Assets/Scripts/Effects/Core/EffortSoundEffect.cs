/*
 * Extends the base skill effect with a hero effort sound at the actor's position, played when a
 * random roll is at or below chance.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class EffortSoundEffect : SkillEffect
{
	public float chance = 0.4f;
	public override void CreateEffect()
	{
		base.CreateEffect();
		if(actor == null) return;
		if(UnityEngine.Random.Range(0f, 1f) <= chance)
		{
			MasterAudio.PlaySound3DAtVector3(AudioParameters.HeroEffort, actor.transform.position);
		}
	}
}
