/*
 * A single-target rune that, besides the base hit, strikes up to attackCount random walkable cells
 * next to the target. Each strike is a coroutine on the active dungeon that waits its own offset.
 * It then shows attackEffect and waits the skill's delay. Finally it damages a reserving character
 * and breaks an unbroken breakable there.
 */
using System.Collections;
using System.Linq;
using Extensions;
using UnityEngine;

public class SingleTargetStormRune : SingleTargetRune {
    public int attackCount;
    public float attackInterval;
    public GameObject attackEffect;
    protected override bool OnPreDelay() {
		if (!base.OnPreDelay()) {
			return false;
		}
		var cell = Dungeon.active.grid.WorldToCell(target.transform.position);
		if (cell == null) {
			return false;
		}
		var neighbors = cell.GetNeighbors().Where(c => c.Walkable).TakeRandom(attackCount);
		if (neighbors == null) {
			return false;
		}
		var combat = actor.GetComponent<CombatBehaviour>();
		if (combat == null) {
			return false;
		}
		for (var i = 0; i < neighbors.Count(); ++i) {
			// The offsets grow with the index: with attackInterval 0.5 and three cells, strikes
			// start after 0.5, 1.0 and 1.5 seconds.
			Dungeon.active.StartCoroutine(SecondaryAttack(neighbors.ElementAtOrDefault(i), attackInterval * (i + 1)));
		}
		return true;
	}
	private IEnumerator SecondaryAttack(Cell cell, float interval) {
		if (cell == null) {
			yield break;
		}
		yield return new WaitForSeconds(interval);
		if (attackEffect != null) {
			var effect = Instantiate(attackEffect, cell.ToWorld(), Quaternion.identity);
			effect.transform.parent = cell.parent;
        }
        yield return new WaitForSeconds(delay);
		if (cell.Reserver != null) {
			var character = cell.Reserver.GetComponent<Character>();
			if (character != null) {
				DamageVictim(character, GetDamage());
			}
		}
		var breakable = cell.GetOccupantOfType<IBreakable>();
		// Already broken objects are skipped, so overlapping strikes don't break the same object
		// twice.
		if (breakable != null && !breakable.Broken) {
			breakable.Break(HitType.Rune);
		}
	}
}
