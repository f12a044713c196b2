/*
 * Performs a directional area attack in two phases. Before the delay, the actor turns toward the
 * target and fires its animation trigger. After the delay, it damages the cell directly ahead plus
 * the cone cells in the facing direction. It can then repeat that sweep once, secondAttackDelay
 * seconds later. The animator, movement and combat components cached in Init are used by both
 * phases, so Init has to run before either delay.
 */
using System.Collections;
using Extensions;
using UnityEngine;

public class ConeAttack : Skill {
    public int coneRange;
    protected CharacterMovement2 movement;
    protected Animator animator;
    protected CombatBehaviour combat;
    public float secondAttackDelay = 0.2f;
    public bool secondAttack = true;
    public override void Init() {
		base.Init();
		animator = actor.GetComponent<Animator>();
		if (animator == null) {
			Debug.LogError("Actor has no animator script");
		}
		movement = actor.GetComponent<CharacterMovement2>();
		if (movement == null) {
			Debug.LogError("Actor has no movement script!");
			
		}

		combat = actor.GetComponent<CombatBehaviour>();
		if (combat == null) {
			Debug.LogError("Actor has no combat script!");
			
		}
	}
	/// <summary>
	/// With no animator this returns false without calling the base, so neither the orientation nor
	/// the trigger happens.
	/// </summary>
	protected override bool OnPreDelay() {
		if (animator != null) {
            if (target != null) {
                movement.Orient(target.transform.position);
            }
			animator.Set(animationTrigger);
			return base.OnPreDelay();
		}
		return false;
    }
    protected override bool OnPostDelay() {
        // If the first sweep fails, for example when there is no Character or no cell, no second
        // sweep is scheduled.
        if (!Attack()) {
            return false;
        }
        if (secondAttack) {
            // The repeat runs on the actor's CombatBehaviour and re-reads the position and
            // currentDirection at that moment; its result is ignored.
            combat.StartCoroutine(SecondAttack(secondAttackDelay));
        }
        return true;
    }
    private bool Attack() {
        if (actor == null) {
            return false;
        }
        var character = actor.GetComponent<Character>();
        if (character == null) {
            return false;
        }
        var cell = Dungeon.active.grid.WorldToCell(actor.transform.position);
        if (cell == null) {
            Debug.LogError("Making cone attack in non-existing cell!");
            return false;
        }
        // The cell ahead is damaged before the cone list is checked, so a null cone list still
        // leaves that cell hit while returning false.
        var neighbor = cell.GetNeighbor(movement.currentDirection);
        if (neighbor != null) {
            DamageCell(neighbor, character);
        }
        var coneCells = cell.GetConeNeighbors(movement.currentDirection);
        if (coneCells == null) {
            return false;
        }
        foreach (var c in coneCells) {
            DamageCell(c, character);
        }
        return true;
    }
    private void DamageCell(Cell cell, Character attacker) {
        if (cell.Reserver != null) {
            var victim = cell.Reserver.GetComponent<Character>();
            if (victim != null && !victim.IsFriendly(attacker)) {
                var damage = GetDamage();
                if (type == Type.Critical) {
                    damage.MakeCritical();
                }
                DamageVictim(victim, damage);
            }
        }
        // Breakables are broken whether or not a character reserves the cell.
        var breakable = cell.GetOccupantOfType<IBreakable>();
        if (breakable != null) {
            breakable.Break(HitType.Normal);
        }
    }
    private IEnumerator SecondAttack(float delay) {
        yield return new WaitForSeconds(delay);
        Attack();
    }
}
