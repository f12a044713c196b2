/*
 * A rune that hits one target. The pre-delay caches the target's Character and IRuneBreakable
 * components. The post-delay damages the character and breaks the breakable, and it succeeds if
 * either component exists.
 */
using UnityEngine;

public class SingleTargetRune : Skill {
	protected Character enemy;
	protected IRuneBreakable breakable;
    protected override bool OnPreDelay() {
		if (target == null) {
			return false;
		}
		enemy = target.GetComponent<Character>();
		breakable = target.GetComponent<IRuneBreakable>();
		if (enemy == null && breakable == null) {
			return false;
		}
		return true;
	}
	protected override bool OnPostDelay() {
		// The components cached in OnPreDelay are used here, so this phase relies on OnPreDelay
		// having run for the current target.
		if (enemy == null && breakable == null) {
			return false;
		}
		if (enemy != null) {
			DamageVictim(enemy, GetDamage());
		}
		if (breakable != null) {
			breakable.Break(HitType.Rune);
		}
		return true;
	}
}
