/*
 * Performs a dragon bite on a target in a neighbouring cell. OnPreDelay fixes the target's cell
 * and picks a head-turn animation. After the skill's delay, OnPostDelay damages every other
 * character near that fixed cell. Perform drives the timing: it fires OnPreDelay effects at once
 * and Time effects at their own delays, split around the bite at delay and the end at duration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Extensions;

public class DragonBiteAttack : SingleTargetAttack {
	public AnimationParameters leftTrigger = AnimationParameters.LookLeftTrigger;
	public AnimationParameters rightTrigger = AnimationParameters.LookRightTrigger;
	/// <summary>
	/// Target cell captured in OnPreDelay; the bite lands here even if the target has moved by
	/// OnPostDelay.
	/// </summary>
	private Cell attackCell;
	private DragonAAI dragonAAI;

	public override void Init() {
		base.Init();
		dragonAAI = actor.GetComponent<DragonAAI>();
		if (dragonAAI == null) {
			Debug.LogError("No DragonA AI script attached!");
		}
		animator = actor.GetComponentInChildren<Animator>();
		if (animator == null) {
			Debug.LogError("No animator attached!");
		}
		cooldown = 1;
	}
	protected override bool OnPreDelay() {
		if (target == null) return false;
		attackCell = Dungeon.active.grid.WorldToCell(target.transform.position);
		var cell = Dungeon.active.grid.WorldToCell(actor.transform.position);
		AnimationParameters trigger;
		// Only the three south-side cells qualify: south plays animationTrigger, south-east plays
		// leftTrigger, south-west plays rightTrigger.
		if (cell.GetNeighbor(NeighborMask.South) == attackCell) {
			trigger = animationTrigger;
		} else if (cell.GetNeighbor(NeighborMask.SouthEast) == attackCell) {
			trigger = leftTrigger;
		} else if (cell.GetNeighbor(NeighborMask.SouthWest) == attackCell) {
			trigger = rightTrigger;
		} else {
			// This will happen if the target for the attack moved since deciding to attack
			return false;
		}
		animator.Set(trigger);
		return true;
	}
	protected override bool OnPostDelay() {
		foreach (var c in Dungeon.active.Characters) {
			if (character == c) continue;
			// A circle of hitAreaRadius around the captured cell's centre is tested against each
			// hit box; no team filter is applied beyond skipping the attacker.
			if (Utils.IntersectsCircleRect(new Circle(attackCell.ToWorld(), hitAreaRadius), c.HitBoxWorld)) {
				DamageVictim(c, GetDamage());
			}
		}
		return true;
	}
	public override bool InRange(Vector3 position, Character target) {
		if (target == null) return false;
		var fromCell = Dungeon.active.grid.WorldToCell(position);
		if (fromCell == null) return false;
		var cell = Dungeon.active.grid.WorldToCell(target.transform.position);
		if (cell == null) return false;

		// True only when both positions map to cells and the target's cell is among the neighbours
		// of the cell at position.
		return fromCell.GetNeighbors().Contains(cell);
	}

	public override IEnumerator Perform() {
		if (actor == null) {
			Debug.LogError("Actor is null, cannot proceed.");
			yield break;
		}

		if(!OnPreDelay()) {
			Debug.LogWarning("Bailing out at OnPreDelay");
			yield break;
		}

		var eff = effects.FindAll(p => p.condition == EffectCondition.OnPreDelay);
		foreach (var e in eff) {
			activeEffects.Add(CreateEffect(e));
		}

		var active = from p in effects.FindAll(p => p.condition == EffectCondition.Time)
					 orderby p.delay
					 select p;

		// Effects are walked in delay order, and each wait is the gap from the previous one. With
		// delay 0.5 and effects at 0.2 and 0.8, the waits are 0.2, then 0.3 to the bite, then 0.3
		// to the second effect.
		IEnumerator<SkillsEffect> enumerator = active.GetEnumerator();
		enumerator.MoveNext();

		var delay = 0f;
		while (enumerator.Current != null) {
			var newDelay = enumerator.Current.delay;
			if (newDelay > this.delay) break;
			
			yield return new WaitForSeconds(newDelay - delay);
			delay = newDelay;
			activeEffects.Add(CreateEffect(enumerator.Current));
			
			if (!enumerator.MoveNext()) {
				// Once all effects are used, the enumerator is swapped for a fresh, unstarted one,
				// so the post-delay loop has no current effect to replay.
				enumerator = active.GetEnumerator();
				break;
			}
		}
		// Pads the remaining time so that OnPostDelay runs at this.delay.
		if (delay < this.delay) {
			yield return new WaitForSeconds(this.delay - delay);
			delay = this.delay;
		}

		if (!OnPostDelay()) {
			Debug.LogWarning("Bailing out at OnPostDelay");
			yield break;
		}

		while (enumerator.Current != null) {
			var newDelay = enumerator.Current.delay;
			if (newDelay > this.duration) break;
			
			yield return new WaitForSeconds(newDelay - delay);
			delay = newDelay;
			activeEffects.Add(CreateEffect(enumerator.Current));
			
			if (!enumerator.MoveNext()) {
				break;
			}
		}
		// Pads to duration, so Perform lasts duration seconds even when no effects remain.
		if (delay < this.duration) {
			yield return new WaitForSeconds(this.duration - delay);
		}
	}
}
