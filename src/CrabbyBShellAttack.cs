using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MoreLinq;

using Extensions;

public class CrabbyBShellAttack : Skill {
	public float damageInterval = 0.33f;
	public float damageRange = 1.25f;
	public float swooshInterval = 0.25f;
	public AnimationParameters animationBool;
	public AnimationCurve rotationCurve;
	public float rotationSpeed;
	public float rotationStartDuration;
	public float rotationStopDuration;
	public float getUpDuration;
	private CharacterMovement2 movement;
	private CombatBehaviour combat;
	private Character character;
	private Animator animator;
	private bool stopped = true;
	public override void Init() {
		base.Init();

		character = actor.GetComponent<Character>();
		if (character == null) {
			Debug.LogError("No character found!");
		}

		movement = actor.GetComponent<CharacterMovement2>();
		if (movement == null) {
			Debug.LogError("No charactermovement found!");
		}

		combat = actor.GetComponent<CombatBehaviour>();
		if (combat == null) {
			Debug.LogError("No combatbehaviour found!");
		}

		animator = actor.GetComponent<Animator>();
		if (animator == null) {
			Debug.LogWarning("No animator found!");
		}

		movement.ignoreOrientation = true;
		stopped = true;

		cooldown = 15;
		if (cooldownCounter < cooldown + duration - 1) cooldownCounter = cooldown + duration;
	}
	public override IEnumerator Perform () {
		if (target == null) {
			yield break;
		}

		if (animator != null) {
			animator.Set(animationTrigger);
			animator.Set(animationBool, true);
		}

		yield return new WaitForSeconds(delay);

		var elapsed = 0f;
		// Spin up
		while (true) {
			if (target == null) {
				yield break;
			}

			if (elapsed >= rotationStartDuration) {
				break;
			}

			var t = Mathf.Clamp01(elapsed / rotationStartDuration);
			var rotation = rotationCurve.Evaluate(t);
			actor.transform.rotation *= Quaternion.Euler(new Vector3(0, rotation * 360.0f));
			
			yield return null;
			elapsed += Time.deltaTime;
		}

		// Spin-main
		var damageTimer = 0f;
		var swooshTime = 0f;
		while (true) {
			if (actor == null || target == null) {
				break;
			}

			if (elapsed > duration) {
				break;
			}

			var currentCell = Dungeon.active.grid.WorldToCell(actor.transform.position);

			foreach (var neighbor in currentCell.GetNeighbors()) {
				if (neighbor == null) continue;
				var breakable = neighbor.GetOccupantOfType<IBreakable>();
				if (breakable != null && !breakable.Broken) {
					breakable.Break(HitType.Normal);
				}
			}
			
			stopped = !movement.IsMoving;
			if (stopped) {
				var targetCell = Dungeon.active.grid.WorldToCell(target.transform.position);
				if (targetCell == null || targetCell.room != currentCell.room) {
					break;
				}

				movement.MoveToCell(targetCell);
			}

			if (swooshTime <= 0) {
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3(AudioParameters.SwooshHi, actor.transform.position);
				swooshTime = swooshInterval;
			}

			if (damageTimer <= 0) {
				foreach (var c in Dungeon.active.Characters) {
					if (c == character) continue;

					var cell = Dungeon.active.grid.WorldToCell(c.transform.position);
					if (cell == null) continue;
					if (cell.room != currentCell.room) continue;

					if (Utils.IntersectsCircleRect(new Circle(actor.transform.position, damageRange), c.HitBoxWorld)) {
						DamageVictim(c, new Damage(1, DamageType.Pure));
					}
				}
				damageTimer = damageInterval;
			}
			
			actor.transform.rotation *= Quaternion.Euler(new Vector3(0, rotationSpeed * Time.deltaTime * 360.0f));

			yield return null;
			elapsed += Time.deltaTime;
			damageTimer -= Time.deltaTime;
			swooshTime -= Time.deltaTime;
		}

		elapsed = 0;
		movement.Stop();
		// Spin extra time if stopped movement
		while (true) {
			if (stopped) break;
			if (elapsed >= 1.0f) break;

			actor.transform.rotation *= Quaternion.Euler(new Vector3(0, rotationSpeed * Time.deltaTime * 360.0f));
			
			yield return null;
			elapsed += Time.deltaTime;
		}

		elapsed = 0;
		// Spin-down
		while (true) {
			if (elapsed >= rotationStopDuration) {
				break;
			}

			var t = 1.0f - Mathf.Clamp01(elapsed / rotationStopDuration);
			actor.transform.rotation *= Quaternion.Euler(new Vector3(0, rotationSpeed * t * Time.deltaTime * 360.0f));
			
			yield return null;
			elapsed += Time.deltaTime;
		}
		actor.transform.rotation = Quaternion.identity;

		if (animator != null) {
			animator.Set(animationBool, false);
		}
		if (getUpDuration > 0) {
			yield return new WaitForSeconds(getUpDuration);
		}
	}
	private Cell GetNewTargetCell(Cell currentCell, Vector3 targetPos) {
		var neighbors = from c in currentCell.GetMajorNeighbors()
			where c.Walkable == true
			select c;
		if (neighbors == null || !neighbors.Any()) {
			Debug.LogError("Could not get major neighbors for crabby!");
			return null;
		}
		var nearest = neighbors.MinBy(c => (c.ToWorld() - targetPos).sqrMagnitude);
		return nearest;
	}
	public override void DeInit() {
		base.DeInit();
		if (movement != null) {
			movement.ignoreOrientation = false;
		}
		stopped = false;
	}
	private void OnStopListener() {
		stopped = true;
	}
}
