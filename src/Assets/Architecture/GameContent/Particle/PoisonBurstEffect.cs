/*
 * Starts at the actor, turns to face the target and travels to the target's position over duration
 * seconds, paced by burstCurve. A missing actor or target ends the effect at once.
 */
using UnityEngine;

public class PoisonBurstEffect : SkillEffect
{
	public AnimationCurve burstCurve;
	
	public override void CreateEffect()
	{
		if (this.actor == null || this.target == null)
		{
			this.Stop();
			return;
		}
		base.transform.position = this.actor.transform.position;
		base.transform.rotation = Quaternion.LookRotation(this.target.transform.position - this.actor.transform.position);
		base.StartCoroutine(Utils.TranslateGameObject(base.gameObject, base.transform.position, this.target.transform.position, null, this.burstCurve, this.duration));
	}
}
