using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Extensions;

public class DragonFireAttack : Skill {
	protected Animator animator;
	protected CombatBehaviour combat;
	protected Character ch;
	protected DragonAAI dragonAAI;
	protected EnemyBehaviour enemyBeh;
	private CharacterMovement2 movement;
	public float delayBetweenRows = .5f;
	public float cellTorchTime = .5f;
	public float maxMoveDuration = 10f;
	public GameObject fireballPrefab;
	public int startRowOffset = 1;

	float attackDuration;

	public override void Init() {
		base.Init();

		if (actor == null) {
			return;
		}

		animator = actor.GetComponentInChildren<Animator>();
		if (animator == null) {
			Debug.LogError("No animator script attached!");
		}

		combat = actor.GetComponent<CombatBehaviour>();
		if (combat == null) {
			Debug.LogError("No combat script attached!");
		}

		ch = actor.GetComponent<Character>();
		if (ch == null) {
			Debug.LogError("No character script attached!");
		}

		dragonAAI = actor.GetComponent<DragonAAI>();
		if (dragonAAI == null) {
			Debug.LogError("No dragon AI script attached!");
		}

		enemyBeh = actor.GetComponent<EnemyBehaviour>();
		if (enemyBeh == null) {
			Debug.LogError("No enemybehaviour script attached!");
		}
		
		movement = actor.GetComponent<CharacterMovement2>();
		if (movement == null) {
			Debug.LogError("No character movement script attached!");
		}


		cooldown = 1;

		attackDuration = duration;
	}

	protected override bool OnPreDelay() {
		if (!base.OnPreDelay()) {
			return false;
		}

		animator.Set(animationTrigger);
		Dungeon.active.SetInteractiveActive(enemyBeh, false);
		Dungeon.active.RemoveInteractive(enemyBeh);
		return true;
	}
	protected override bool OnPostDelay() {
		if (actor == null || combat == null) {
			return false;
		}

		var currentCell = Dungeon.active.grid.WorldToCell(actor.transform.position);
		if (currentCell == null) return false;
		var targetCell = Dungeon.active.grid.GetCell(currentCell.Row - startRowOffset, currentCell.Col);
		if (targetCell == null) {
			targetCell = currentCell;
		}
		 var cells = from c in currentCell.room.floors
					 where c.Row == targetCell.Row && c.Walkable
					 orderby c.Col descending
					 select c;
		var dist = 0f;
		for (int i = 0; i < cells.Count(); i++) {
			dist = delayBetweenRows * i;
			combat.StartCoroutine(TorchRow(cells.ElementAt(i), dist));
		}

		combat.StartCoroutine(ReturnInteractivity(dist - delayBetweenRows));
		
		return true;
	}

	IEnumerator ReturnInteractivity(float delay) {
		yield return new WaitForSeconds(delay);

		if (enemyBeh == null) yield break;

		Dungeon.active.AddInteractive(enemyBeh);
		Dungeon.active.SetInteractiveActive(enemyBeh, true);
	}

	public override IEnumerator Perform () {
		if (actor == null) {
			Debug.LogError("Actor is null, cannot proceed.");
			yield break;
		}

		if (dragonAAI == null || dragonAAI.CenterCell == null) {
			yield break;
		}

		var cell = Dungeon.active.grid.WorldToCell(actor.transform.position);
		var moveToCell = dragonAAI.CenterCell;
		if (cell != moveToCell) {
			animator.Set(AnimationParameters.IdleBool, false);
			animator.Set(AnimationParameters.WalkBool, true);

			// Move to cell first, then attack
			var tr = actor.transform;
			const float tolerance = 0.5f;
			var walkDuration = (moveToCell.ToWorld() - tr.position).magnitude / dragonAAI.speed;
            walkDuration += tolerance;
			attackDuration += walkDuration;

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
				enumerator = active.GetEnumerator();
				break;
			}
		}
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
			if (newDelay > attackDuration) break;
			
			yield return new WaitForSeconds(newDelay - delay);
			delay = newDelay;
			activeEffects.Add(CreateEffect(enumerator.Current));
			
			if (!enumerator.MoveNext()) {
				break;
			}
		}
		if (delay < attackDuration) {
			yield return new WaitForSeconds(attackDuration - delay);
		}

		if (animator != null) {
			animator.Set(AnimationParameters.WakeupTrigger);
		}
		DarkTonic.MasterAudio.MasterAudio.StopAllSoundsOfTransform(actor.transform);
	}

	IEnumerator TorchRow(Cell startingCell, float delay) {
		if (startingCell == null) yield break;
		if (delay > 0) yield return new WaitForSeconds(delay);
		
		Cell curCell = startingCell;

		if (fireballPrefab == null) yield break;
		DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3(AudioParameters.DragonFlameA, curCell.ToWorld());
		GameObject obj = Instantiate(fireballPrefab, curCell.ToWorld(), fireballPrefab.transform.rotation);
		DragonFireball fireball = obj.GetComponent<DragonFireball>();
		var damage = GetDamage();
		damage.MultiplyDamage(Random.Range(damageMultiplier, 1f));
		fireball.Roll(dragonAAI.direction, damage);
	}
}
