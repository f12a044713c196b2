/*
 * Sweeps an attack around the actor's own cell. After the wind-up it hits the cell in front, then
 * steps through the eight neighbouring cells in the chosen direction. Perform records the starting
 * cell and the cell ahead and spawns effects up to delay. It then runs a per-frame loop that moves
 * to the next neighbour every attackDuration / (attackRounds * 8) seconds until attackDuration has
 * passed. GetNextNeighborMask supplies each next direction. DamageCell damages a character
 * reserving the cell and breaks any unbroken breakable in it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using MoreLinq;
using UnityEngine;

public class RotatingAttack : Skill
{
    /// <summary>
    /// Chooses which way GetNextNeighborMask walks around the eight neighbours.
    /// </summary>
    public enum RotationDirection
    {
        Clockwise,
        CounterClockwise
    }

    public float attackDuration;
    public int attackRounds;
    public RotationDirection rotationDir;

    private Cell startCell;
    private Cell currentCell;
    protected CharacterMovement2 movement;
    protected Animator animator;

   
    /// <summary>
    /// Missing components are only logged. OnPreDelay returns false when animator is null, which
    /// ends Perform early.
    /// </summary>
    public override void Init()
    {
        base.Init();

        animator = actor.GetComponent<Animator>();
        if (animator == null)
        {
            Debug.LogError("Actor has no animator script");
        }
        
        movement = actor.GetComponent<CharacterMovement2>();
        if (movement == null)
        {
            Debug.LogError("Actor has no movement script!");
        }
    }

    protected override bool OnPreDelay()
    {
        if (animator != null)
        {
            // Turns the actor instantly rather than through a coroutine, so the facing used to
            // pick the first swept cell points at the target.
            if (target != null)
                movement.Orient(target.transform.position);

            animator.Set(animationTrigger);
            return base.OnPreDelay();
        }

        return false;
    }

    public override IEnumerator Perform()
    {
        if (actor == null)
        {
            Debug.LogError("Actor is null, cannot proceed.");
            yield break;
        }

        // 1. Pre delay

        if (!OnPreDelay())
        {
            Debug.LogWarning("Bailing out at OnPreDelay");
            yield break;
        }

        // 1.1 Spawn all effects at OnPreDelay

        var onPreEffects = this.effects.FindAll(p => p.condition == EffectCondition.OnPreDelay);
        foreach (var effect in onPreEffects)
        {
            activeEffects.Add(CreateEffect(effect, null));
        }


        // Not moving
        startCell = Dungeon.active.grid.WorldToCell(actor.transform.position);

        // Currently attacking
        currentCell = Dungeon.active.grid.WorldToCell(actor.transform.position + actor.transform.forward);
        
        // If the point one unit ahead maps to the actor's own cell, there is no neighbour to sweep
        // from, so the skill ends. This also happens when both lookups return null.
        if (currentCell == startCell)
        {
            yield break;
        }

        // 1.2 Spawn effects using delay

        var effects = this.effects
                          .FindAll(p => p.condition == EffectCondition.Time)
                          .OrderBy(p => p.delay);

        var effectEnumerator = effects.GetEnumerator();
        effectEnumerator.MoveNext();

        float elapsedTime = 0;
        while (effectEnumerator.Current != null)
        {
            float effectDelay = effectEnumerator.Current.delay;
            if (effectDelay > delay)
                break;

            yield return new WaitForSeconds(effectDelay - elapsedTime);
            elapsedTime = effectDelay;

            activeEffects.Add(CreateEffect(effectEnumerator.Current, null));

            // If we've reached the end of the enumerable, reset it, so that we
            // can re-enumerate effects for the second loop
            if (!effectEnumerator.MoveNext())
            {
                effectEnumerator = effects.GetEnumerator();
                break;
            }
        }

        // Should not happen but just in case to guarantee max delay is applied
        if (elapsedTime < delay)
        {
            // elapsedTime is not updated after this wait, because the sweep below keeps its own
            // clocks.
            yield return new WaitForSeconds(delay - elapsedTime);
        }

        // 2. Do the attack rotation 

        float cellDelay = attackDuration / (attackRounds * 8);
        // cellDelay splits attackDuration over attackRounds full turns of eight cells. For
        // example, attackDuration 2 and attackRounds 2 give 2 / 16 = 0.125 s per cell. cellTime
        // counts toward the next step and t toward the end.
        float cellTime = 0;
        float t = 0;
        // The cell in front is hit before any step, so each later step hits a new neighbour.
        DamageCell(currentCell);

        // The starting direction comes from the actor's yaw, so the sweep continues from the way
        // the actor faces.
        NeighborMask currentNeighbor = Utils.GetDirection(actor.transform.rotation.eulerAngles.y);
        
        while (true)
        {
            // At most one step is taken per frame, and cellTime resets to 0 rather than
            // subtracting cellDelay. Leftover time is therefore dropped, and long frames produce
            // fewer than attackRounds * 8 steps.
            if (cellTime >= cellDelay)
            {
                currentNeighbor = GetNextNeighborMask(rotationDir, currentNeighbor);
                // Neighbours are always taken around startCell, the actor's cell when the attack
                // began, even if the actor moves.
                currentCell = startCell.GetNeighbor(currentNeighbor);

                DamageCell(currentCell);
                cellTime = 0;
            }

            // Checked after the step, so a step due on the final frame still lands.
            if (t >= this.attackDuration)
                break;

            t += Time.deltaTime;
            cellTime += Time.deltaTime;
            yield return null;
        }

        // Adjust duration to account for effects 0 start affect
        yield return new WaitForSeconds(duration - (this.attackDuration + this.delay));
    }

    /// <summary>
    /// Damages a Character found on the cell's Reserver, made critical when this skill's type is
    /// Critical. It then breaks the cell's breakable unless it is already broken. A null cell is
    /// ignored.
    /// </summary>
    void DamageCell(Cell cell)
    {
        if (cell == null)
            return;

        if (cell.Reserver != null)
        {
            var chr = cell.Reserver.GetComponent<Character>();
            if (chr != null)
            {
                var dmg = GetDamage();
                if (this.type == Type.Critical)
                {
                    dmg.MakeCritical();
                }
                DamageVictim(chr, dmg);
            }
        }

        var breakable = cell.GetOccupantOfType<IBreakable>();
        if (breakable != null)
        {
            if (!breakable.Broken)
                breakable.Break(HitType.Normal);
        }
    }

    /// <summary>
    /// Returns the next of the eight compass directions. Cardinal flags are tested before
    /// diagonals, so a mask with several flags resolves to its first match; any other value falls
    /// back to North. Example with Clockwise: East gives SouthEast, then South, then SouthWest.
    /// </summary>
    private NeighborMask GetNextNeighborMask(RotationDirection rotDir, NeighborMask neighborMask)
    {
        // North
        if ((neighborMask & NeighborMask.North) == NeighborMask.North)
            return rotDir == RotationDirection.Clockwise ? NeighborMask.NorthEast : NeighborMask.NorthWest;

        // South
        if ((neighborMask & NeighborMask.South) == NeighborMask.South)
            return rotDir == RotationDirection.Clockwise ? NeighborMask.SouthWest : NeighborMask.SouthEast;

        // East
        if ((neighborMask & NeighborMask.East) == NeighborMask.East)
            return rotDir == RotationDirection.Clockwise ? NeighborMask.SouthEast : NeighborMask.NorthEast;

        // West
        if ((neighborMask & NeighborMask.West) == NeighborMask.West)
            return rotDir == RotationDirection.Clockwise ? NeighborMask.NorthWest : NeighborMask.SouthWest;

        // North West
        if ((neighborMask & NeighborMask.NorthWest) == NeighborMask.NorthWest)
            return rotDir == RotationDirection.Clockwise ? NeighborMask.North : NeighborMask.West;

        // North East
        if ((neighborMask & NeighborMask.NorthEast) == NeighborMask.NorthEast)
            return rotDir == RotationDirection.Clockwise ? NeighborMask.East : NeighborMask.North;

        // South West
        if ((neighborMask & NeighborMask.SouthWest) == NeighborMask.SouthWest)
            return rotDir == RotationDirection.Clockwise ? NeighborMask.West : NeighborMask.South;

        // South East
        if ((neighborMask & NeighborMask.SouthEast) == NeighborMask.SouthEast)
            return rotDir == RotationDirection.Clockwise ? NeighborMask.South : NeighborMask.East;

        return NeighborMask.North;
    }
}
