/*
 * Makes a single-target attack that lunges toward the target and lands a random number of hits at
 * preset times. Each hit damages the victim only if its hitbox overlaps a small circle one unit in
 * front of the actor. OnPreDelay does all the work, including starting the Attacks coroutine on
 * the combat component, and OnPostDelay adds nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using Random = UnityEngine.Random;

public class SlashRabbitAAttack : SingleTargetAttack
{
	protected CombatBehaviour combat;
	public float[] attackHits;
	public float normalAttackDuration = 1.5f;
	public AnimationParameters stunAttackTrigger;
	public int minAttacks = 2;
	public int maxAttacks = 4;


	public override void Init()
	{
		base.Init();
		if (actor != null)
		{
			combat = actor.GetComponent<CombatBehaviour>();
		}
	}

	protected override bool OnPreDelay()
	{
		// The combat component plus the inherited animator and character are required, or the
		// skill bails out.
		if(combat == null || animator == null || character == null)
		{
			return false;
		}

		if (movement != null)
		{
			if (target != null)
			{
				movement.Orient(target.transform.position);
			}
			if (target != null && positionCurve.length > 0)
			{
				float distance = (target.transform.position - actor.transform.position).magnitude;
				movement.TranslateForward(distance + distanceOffset, duration, positionCurve);
			}
		}
		

		// Random.Range with ints excludes its upper bound, so the +1 makes the count run from
		// minAttacks to maxAttacks, 2 to 4 by default.
		combat.StartCoroutine(Attacks(attackHits.TakeRandom(Random.Range(minAttacks, maxAttacks + 1))));
		animator.Set(animationTrigger);
		// Overwrites duration on every use with normalAttackDuration.
		duration = normalAttackDuration;

		return true;
	}

	protected override bool OnPostDelay()
	{
		return true;
	}

	IEnumerator Attacks(IEnumerable<float> attacks)
	{
		if (!attacks.Any())
		{
			yield break;
		}

		// Sorting keeps each wait non-negative: hit times 0.6, 0.2 and 0.9 become waits of 0.2,
		// 0.4 and 0.3.
		var orderedAttacks = attacks.OrderBy(f => f);
		var enumerator = orderedAttacks.GetEnumerator();
		enumerator.MoveNext(); // Enumeratoren starts by default at position -1

		float hitDelay = 0f;
		while (true)
		{
			float newDelay = enumerator.Current;
			yield return new WaitForSeconds(newDelay - hitDelay);
			hitDelay = newDelay;
			// actor.transform.forward has length one, so hits are checked one unit ahead of the
			// actor.
			var hitPosition = actor.transform.position + actor.transform.forward;
			if (victim != null && Utils.IntersectsCircleRect(new Circle(hitPosition, hitAreaRadius), victim.HitBoxWorld))
			{
				DamageVictim(victim, GetDamage());
			}

			if (!enumerator.MoveNext())
			{
				break;
			}
			
		}
	}
}
