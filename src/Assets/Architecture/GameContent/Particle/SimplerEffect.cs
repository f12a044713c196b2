/*
 * Moves the effect onto the actor's position when there is an actor.
 */
using UnityEngine;

public class SimplerEffect : SkillEffect
{
	public override void CreateEffect()
	{
		if (this.actor != null)
		{
			base.transform.position = this.actor.transform.position;
		}
	}
}
