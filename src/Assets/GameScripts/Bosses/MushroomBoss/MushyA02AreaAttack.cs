/*
 * Boss area attack on the walkable cells the grid returns around the actor, within maxRange
 * rounded up. After the actor turns to the target, it collects the cells, plays an anticipation
 * animation and places a marker on each cell. Once delay plus anticipationDuration has passed, it
 * hands each cell its own damage skill through the dungeon's CellSkill. Perform drives the timing
 * and fires timed effects in delay order across three phases. DeInit stops any markers still
 * tracked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;
using System.Linq;
using Extensions;

public class MushyA02AreaAttack : Skill
{
    protected CharacterMovement2 movement;
	protected CombatBehaviour combat;
	protected Animator animator;
	protected Character character;
	protected Character victim;

    public AnimationParameters anticipationTrigger;
	private float _attackDelay;
    public GameObject attackMarkerPrefab;
    public Skill cellDamageSkill;
    public float cellDamageInterval;
    public float cellDamageDuration;
    public float anticipationDuration = 1f;
    public float latentDuration = 0.5f;

    /// <summary>
    /// One stop handle per placed marker, kept so DeInit can stop them all.
    /// </summary>
    private List<StopEvent> markerStopEvents;

    /// <summary>
    /// Filled by OnPreDelay and read by OnPostDelay, so damage lands on the same cells that were
    /// marked.
    /// </summary>
    private ICollection<Cell> hitCells;


    public override void Init()
    {
        base.Init();
        animator = actor.GetComponent<Animator>();
        movement = actor.GetComponent<CharacterMovement2>();
		combat = actor.GetComponent<CombatBehaviour>();
		character = actor.GetComponent<Character>();
		// The victim is read from target here, so target must be set before Init.
		victim = target.GetComponent<Character>();
		// The moment damage is placed, counted from the end of the first turn. For example, delay
		// 0.5 and anticipationDuration 1 give 1.5 seconds.
		_attackDelay = delay + anticipationDuration;  

    }

    protected override bool OnPreDelay()
    {
        if (animator == null || target == null)
        {
            return false;
        }

        var mask = Cell.Type.Walkable;
        // Rounds the range up to whole cells; for example, maxRange 2.3 gives radius 3.
        var radius = Mathf.CeilToInt(maxRange);
		hitCells = Grid.GetCellsInsideSquareDistance(actor.transform.position, radius, mask, false);
        animator.Set(anticipationTrigger);

        // Without a prefab, no markers are placed and markerStopEvents stays null, which DeInit
        // checks.
        if (attackMarkerPrefab != null)
        {
            markerStopEvents = new List<StopEvent>();
		    foreach (var cell in hitCells)
		    {
                var stopEvent = new StopEvent();
		        Targeting.TargetCell(cell, attackMarkerPrefab, anticipationDuration, latentDuration, stopEvent);
                markerStopEvents.Add(stopEvent);
		    }
        }

        return base.OnPreDelay();
    }

    protected override bool OnPostDelay()
    {
        // A null enemy list ends the step with success and no damage.
        var enemies = Dungeon.active.GetEnemies(character);
        if (enemies == null)
        {
            return true;
        }

        var cellSkill = Dungeon.active.GetComponent<CellSkill>();
        if (cellSkill == null)
        {
            Debug.LogError("No CellSkill attached to Dungeon!");
        }

        foreach (var cell in hitCells)
        {
            // One copy of the damage skill per cell. It carries this skill's dice, multiplier and
            // damage type plus the interval and duration settings, with the current enemies as its
            // victims.
            var skill = Instantiate(cellDamageSkill) as SingleCellIntervalDamageSkill;
            skill.actor = actor;
            skill.dice = dice;
            skill.damageMultiplier = damageMultiplier;
            skill.damageType = damageType;
            skill.victims = enemies;
            skill.duration = cellDamageDuration;
            skill.interval = cellDamageInterval;
            skill.cell = cell;
            cellSkill.PerformSkill(cell, skill, true);   
        }

        return true;
    }

    public override IEnumerator Perform()
    {
        if (actor == null)
        {
            Debug.LogError("Actor is null, cannot proceed.");
            yield break;
        }

        if (target == null) {
			yield break;
		}

		if (movement == null) {
			yield break;
		}
		// Faces the target before any timing starts, so every effect delay counts from the end of
		// this turn.
		yield return movement.StartCoroutine (movement.OrientCoroutine (target.transform.position));


		if (!OnPreDelay())
        {
            Debug.LogWarning("Bailing out at OnPreDelay");
            yield break;
        }

        var eff = effects.FindAll(p => p.condition == EffectCondition.OnPreDelay);

        foreach (var e in eff)
        {
            activeEffects.Add(CreateEffect(e));
        }

        var active = effects.FindAll(p => p.condition == EffectCondition.Time)
            .OrderBy(p => p.delay);

        // All three phases share this one enumerator and the elapsed time. An effect that ends one
        // phase is the first one the next phase considers.
        var enumerator = active.GetEnumerator();

        enumerator.MoveNext();

        // Local elapsed time; it shadows the delay field, which only feeds _attackDelay.
        var delay = 0f;

        // Phase one fires timed effects due by anticipationDuration. Example with delay 0.5,
        // anticipation 1, duration 2 and effects at 0.3, 1.2 and 2.0: wait 0.3 and fire; stop at
        // 1.2; wait 0.7 and trigger the attack animation. Phase two waits 0.2, fires 1.2 and stops
        // at 2.0; wait 0.3 and place damage. Phase three waits 0.5 and fires 2.0, then a final
        // wait of 1.0 reaches 3.
        while (enumerator.Current != null)
        {
            var newDelay = enumerator.Current.delay;

            if (newDelay > anticipationDuration)
            {
                break;
            }

            yield return new WaitForSeconds (newDelay - delay);

            delay = newDelay;

            activeEffects.Add(CreateEffect(enumerator.Current));

            if (!enumerator.MoveNext())
            {
                enumerator = active.GetEnumerator();
                break;
            }
        }

        if (delay < anticipationDuration)
        {
            yield return new WaitForSeconds ((anticipationDuration - delay));
            delay = anticipationDuration;
            animator.Set(animationTrigger);
        }

        while (enumerator.Current != null)
        {
            var newDelay = enumerator.Current.delay;

            if (newDelay > _attackDelay)
            {
                break;
            }

            yield return new WaitForSeconds (newDelay - delay);

            delay = newDelay;

            activeEffects.Add(CreateEffect(enumerator.Current));

            if (!enumerator.MoveNext())
            {
                enumerator = active.GetEnumerator();
                break;
            }
        }

        if (delay < _attackDelay)
        {
            yield return new WaitForSeconds (_attackDelay - delay);
            delay = _attackDelay;
        }

        if (!OnPostDelay())
        {
            Debug.LogWarning("Bailing out at OnPostDelay");
            yield break;
        }

        while (enumerator.Current != null)
        {
            var newDelay = enumerator.Current.delay;

            if (newDelay > duration)
            {
                break;
            }

            yield return new WaitForSeconds (newDelay - delay);

            delay = newDelay;

            activeEffects.Add(CreateEffect(enumerator.Current));

            if (!enumerator.MoveNext())
            {
                break;
            }
        }

        // The total length is duration extended by the anticipation time; for example, 2 + 1 gives
        // 3 seconds.
        var adjDuration = duration + anticipationDuration;
        if (delay < adjDuration)
        {
            yield return new WaitForSeconds (adjDuration - delay);
        }

		if (target != null) {
			yield return movement.StartCoroutine (movement.OrientCoroutine (target.transform.position));
		}
    }

    public override bool InRange(Vector3 position, Character target)
    {
        var cActor = Dungeon.active.grid.WorldToCell(position);

        var cTarget = Dungeon.active.grid.WorldToCell(target.transform.position);


        if (cActor == null || cTarget == null)
        {
            return false;
        }

        // In range only when the target's cell is a neighbour of the actor's cell. A position that
        // maps to no cell gives false.
        return cActor.GetNeighbors().Contains(cTarget);
    }

    public override void DeInit()
    {
        base.DeInit();
        // No markers exist if OnPreDelay never placed any.
        if (markerStopEvents == null)
        {
            return;
        }

        foreach (var c in markerStopEvents)
        {
            c.Stop();
        }

        // Clearing and nulling makes a second DeInit return early.
        markerStopEvents.Clear();
        markerStopEvents = null;
    }
}
