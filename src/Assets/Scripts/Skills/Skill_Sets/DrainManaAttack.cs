/*
 * Uses the same forward circle hit test, but each target hit also loses manaDrainAmount mana
 * through UseMana, and the attacker gains nothing.
 */
using UnityEngine;

public class DrainManaAttack : SingleTargetAttack
{
	public int manaDrainAmount = 3;

	protected override bool OnPostDelay()
	{
		if (actor == null)
			return false;

		if (victim != null)
		{
			Vector3 hitPosition = actor.transform.position + actor.transform.forward;
			if (Utils.IntersectsCircleRect(new Circle(hitPosition, hitAreaRadius), victim.HitBoxWorld))
			{
				Damage damage = GetDamage();

				DamageVictim(victim, damage);

				victim.UseMana(manaDrainAmount);
			}
		}
		else
		{
			Vector3 hitPosition = actor.transform.position + actor.transform.forward;
			// With no victim set, all enemies of the character inside the circle are damaged and
			// drained.
			foreach (Character target in Dungeon.active.GetEnemies(character))
			{
				if (Utils.IntersectsCircleRect(new Circle(hitPosition, hitAreaRadius), target.HitBoxWorld))
				{
					Damage damage = GetDamage();

					DamageVictim(target, damage);

					target.UseMana(manaDrainAmount);
				}
			}
		}
        // True is returned whether or not anything was hit; only a missing actor yields false.
        return true;
    }
}
