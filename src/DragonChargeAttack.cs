using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Extensions;

public class DragonChargeAttack : Skill {
	public float chargeSpeed = 4f;
	public float chargeDistance = 50f;
	public float pillarHitChance = 0.5f;
	public float jumpDuration = 1.3f;
	public float dropDuration = 1.6f;
	public float dropEffectTime = 0.88f;
	public float hitAreaRadius = 0.25f;
	public AnimationParameters startTrigger;
	public AnimationParameters persistentBool;
	public AnimationParameters jumpTrigger = AnimationParameters.JumpATrigger;
	public AnimationParameters dropTrigger = AnimationParameters.DungeonDropTrigger;
	public GameObject puffEffectPrefab;
	public float stunDuration = 1f;
	public float stunTime = 3f;
	public float stunAnimDelay = 0.1f;

	private Animator animator;
	private CharacterMovement2 movement;
	private CombatBehaviour combat;
	private EnemyBehaviour enemyBeh;
	private DragonAAI dragon;

	private Cell startCell;
	private Cell currentCell;
	[SerializeField]
	private float chargeDuration;


	private Transform transform;

	public override void Init() {
		base.Init();

		animator = actor.GetComponentInChildren<Animator>();
		if (animator == null) {
			Debug.LogError("No animator found!");
		}

		movement = actor.GetComponent<CharacterMovement2>();
		if (movement == null) {
			Debug.LogError("No movement found!");
		}

		combat = actor.GetComponent<CombatBehaviour>();
		if (combat == null) {
			Debug.LogError("No combat found!");
		}

		enemyBeh = actor.GetComponent<EnemyBehaviour>();
		if (enemyBeh == null) {
			Debug.LogError("No enemy behaviour found!");
		}

		dragon = actor.GetComponent<DragonAAI>();
		if (dragon == null) {
			Debug.LogError("No DragonAAI found!");
		}

		chargeDuration = chargeDistance / chargeSpeed;
		duration = delay + chargeDuration * 2f;
		cooldown = 1;
	}

	protected override bool OnPreDelay() {
		if (!base.OnPreDelay()) {
			return false;
		}
		startCell = Dungeon.active.grid.WorldToCell(transform.position);
		if (startCell == null) return false;
		animator.Set(startTrigger);
		animator.Set(persistentBool, true);
		
		var eff = effects.FindAll(p => p.condition == EffectCondition.OnPreDelay);
		foreach (var e in eff) {
			activeEffects.Add(CreateEffect(e));
		}

		return true;
	}

	public override IEnumerator Perform () {
		transform = actor.transform.Find("dragonA__setA_001_rig_pre");
		if (transform == null) transform = actor.transform;

		Cell targetCell = null;
		Cell cell = Dungeon.active.grid.WorldToCell(transform.position);
		if (Random.Range(0f, 1f) < pillarHitChance) {
			List<Cell> cells = new List<Cell>();
			foreach (var c in cell.room.floors) {
				var obj = c.GetOccupantOfType<DragonPillarBehaviour>();
				if (obj == null) continue;
				var p = obj.GetComponent<DragonPillarBehaviour>();
				if (p == null || p.Destroyed) continue;
				cells.Add(c);
			}
			if (cells.Any()) targetCell = cells.TakeOneRandom();
		}
		if (targetCell == null) {
			if (Dungeon.active.Player != null) targetCell = Dungeon.active.grid.WorldToCell(Dungeon.active.PlayerPosition);
		}
		if (targetCell == null) {
			yield break;
		}

		if (dragon == null) {
			// Without reference to Dragon AI
			yield break;
		}

		Cell moveToCell = Dungeon.active.grid.GetCell(cell.Row, targetCell.Col);
		if (cell != moveToCell) {
			animator.Set(AnimationParameters.IdleBool, false);
			animator.Set(AnimationParameters.WalkBool, true);

			// Move to cell first, then start charging
			var tr = actor.transform;
			const float tolerance = 0.5f;
			var walkDuration = (moveToCell.ToWorld() - tr.position).magnitude / dragon.speed;
            walkDuration += tolerance;
			duration += walkDuration;

			yield return movement.StartCoroutine(
				movement.MoveToCell(
					moveToCell,
					AnimationCurve.Linear(0f, 0f, 1f, 1f),
					duration: walkDuration
				)
			);
			animator.Set(AnimationParameters.WalkBool, false);
			animator.Set(AnimationParameters.IdleBool, true);
		}

		if (!OnPreDelay()) {
			Debug.LogWarning("Bailing out at OnPreDelay");
			yield break;
		}

		yield return new WaitForSeconds(delay);

		if (combat == null) yield break;

		if (enemyBeh != null && Dungeon.active != null) {
			Dungeon.active.SetInteractiveActive(enemyBeh, false);
			Dungeon.active.RemoveInteractive(enemyBeh);
		}
		combat.StartCoroutine(
			Utils.TranslateGameObjectForward(transform.gameObject, chargeDistance, chargeDuration, AnimationCurve.Linear(0f, 0f, 1f, 1f))
		);

		var t = 0f;
		var stunned = false;
		var player = Dungeon.active.Player;
		var ch = player.GetComponent<Character>();
		while (true) {
			if (t > chargeDuration + delay) {
				break;
			}

			cell = Dungeon.active.grid.WorldToCell(transform.position);

			if (cell == null || cell.IsAnyType(Cell.Type.Boundary)) {
				break;
			}

			if (cell != currentCell) {
				currentCell = cell;
			}

			if (!stunned) {
				var center = transform.position + transform.forward;
				if (Utils.IntersectsCircleRect(new Circle(center, hitAreaRadius), ch.HitBoxWorld)) {
					DamageVictim(ch, GetDamage());
					stunned = true;
					DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3(AudioParameters.BashRumble, center);
				}
			}

			var occupants = currentCell.GetOccupants();
			foreach (var obj in occupants) {
				var p = obj.GetComponent<DragonPillarBehaviour>();
				if (p == null) continue;
				p.DestroyPillar();
			}

			yield return null;
			t += Time.deltaTime;
		}
		animator.Set(jumpTrigger);
		animator.Set(persistentBool, false);

		DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3(AudioParameters.SwooshLo, transform.position);

		yield return new WaitForSeconds(jumpDuration);

		transform.position = startCell.ToWorld();

		animator.Set(dropTrigger);
		yield return new WaitForSeconds(dropEffectTime);
		if (puffEffectPrefab != null) {
			Instantiate(puffEffectPrefab, transform.position, transform.rotation);
		}
		DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3(AudioParameters.BashRumble, transform.position);
		yield return new WaitForSeconds(dropDuration - dropEffectTime);
	}

	public override void DeInit() {
		if (enemyBeh != null) {
			Dungeon.active.AddInteractive(enemyBeh);
			Dungeon.active.SetInteractiveActive(enemyBeh, true);
		}
	}

	protected override IEnumerable<Modifier> GetModifiers() {
		yield return new StunModifier(stunDuration);
	}
}
