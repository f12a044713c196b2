/*
 * A rune that heals the dungeon's active hero by the skill's total damage, unless the hero has
 * died by the end of the delay.
 */
using UnityEngine;

public class HealRune : Skill {
	private Character hero;
    protected override bool OnPreDelay() {
		hero = Dungeon.active.Character;
		return hero != null;
	}
	protected override bool OnPostDelay() {
		if (hero.Is(Character.State.Dead)) {
			return false;
		}
		hero.Heal(GetDamage().Total);
		return true;
	}
}
