/*
 * Melee attack that, once its delay ends, damages whatever overlaps a circle of hitAreaRadius one
 * unit in front of the actor, then heals the attacking character by a share of each hit's damage.
 */
using UnityEngine;

public class DrainLifeAttack : SingleTargetAttack
{
	public float lifeDrainScale;

	protected override bool OnPostDelay()
	{
		if (actor == null)
			return false;

		if (victim != null)
		{
			// transform.forward has unit length, so the circle's centre always sits one unit ahead
			// of the actor.
			Vector3 hitPosition = actor.transform.position + actor.transform.forward;
			if (Utils.IntersectsCircleRect(new Circle(hitPosition, hitAreaRadius), victim.HitBoxWorld))
			{
				Damage damage = GetDamage();

				DamageVictim(victim, damage);

				if (character != null)
				{
					// For example, a Total of 20 with lifeDrainScale 0.25 heals 5.
					float amount = damage.Total * lifeDrainScale;
					character.Heal(amount);
				}
			}
		}
		else
		{
			Vector3 hitPosition = actor.transform.position + actor.transform.forward;
			// With no locked victim, every enemy inside the circle is hit, each getting its own
			// GetDamage result and its own heal.
			foreach (Character target in Dungeon.active.GetEnemies(character))
			{
				if (Utils.IntersectsCircleRect(new Circle(hitPosition, hitAreaRadius), target.HitBoxWorld))
				{
					Damage damage = GetDamage();

					DamageVictim(target, damage);

					if (character != null)
					{
						float amount = damage.Total * lifeDrainScale;
						character.Heal(amount);
					}
				}
			}
		}

		return true;
	}
}
