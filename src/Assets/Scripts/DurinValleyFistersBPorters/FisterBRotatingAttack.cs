/*
 * Performs a spinning attack around the actor's cell. After the pre-delay, it steps through the
 * eight neighbor cells in the chosen direction. At each step it hits one neighbor and the neighbor
 * opposite it, so a two-ended line sweeps around the actor. Over attackDuration the line makes
 * attackRounds full turns. GetNextNeighborMask supplies the rotation order,
 * GetOppisiteNeighborMask the opposite cell, and DamageCell the per-cell damage and breaking.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using UnityEngine;

public class FisterBRotatingAttack : Skill
{
    public float attackDuration = 0.0f;
    /// <summary>
    /// The number of full turns, each made of eight steps.
    /// </summary>
    public int attackRounds;
    public RotationDirection rotationDir;
    private Cell startCell;
    private Cell currentCell;

    protected CharacterMovement2 movement;
    protected Animator animator;

    public enum RotationDirection
    {
        Clockwise,
        CounterClockwise
    }

    public override void Init()
    {
        base.Init();
        animator = actor.GetComponent<Animator>();
        if (animator == null) {
            Debug.LogError("Actor has no animator script");
        }
        movement = actor.GetComponent<CharacterMovement2>();
        if (movement == null) {
            Debug.LogError("Actor has no movement script!");
        }
    }

    protected override bool OnPreDelay()
    {
        if (animator != null) {

            if (target != null) {
                movement.Orient(target.transform.position);
            }

            animator.Set(animationTrigger);
            return base.OnPreDelay();
        }
        else {
            return false;
        }
        
    }

    public override IEnumerator Perform()
    {
        if (actor == null) {
            Debug.LogError("Actor is null, cannot proceed.");
            yield break;
        }
        if (!OnPreDelay()) {
            Debug.LogWarning("Bailing out at OnPreDelay");
            yield break;
        }

        var eff = effects.FindAll(p => p.condition == EffectCondition.OnPreDelay);
        foreach (SkillsEffect currentEffect in eff) {
            activeEffects.Add(CreateEffect(currentEffect));
        }

        // startCell is the pivot for the whole sweep. It is captured after the pre-delay effects
        // have already been created.
        startCell = Dungeon.active.grid.WorldToCell(actor.transform.position);
        currentCell = Dungeon.active.grid.WorldToCell(actor.transform.position + actor.transform.forward);

        // If the point one unit ahead falls in the actor's own cell, the skill ends here and no
        // timed effects or hits happen.
        if(currentCell == startCell) { yield break; }
        var active = effects.FindAll(p => p.condition == EffectCondition.Time).OrderBy(p => p.delay);

        var currentAction = active.GetEnumerator();
        currentAction.MoveNext();


        float delay = 0;
        float newDelay;
        

        while (currentAction.Current != null) {
            newDelay = currentAction.Current.delay;
            if (newDelay > this.delay) { break; }
            yield return new WaitForSeconds(newDelay - delay);
            delay = newDelay;
            activeEffects.Add(CreateEffect(currentAction.Current));
            if (!currentAction.MoveNext()) {
                currentAction = active.GetEnumerator();
                break;
            }
        }

        // Pads the wait to the full pre-delay. The local delay is not advanced here.
        if (delay < this.delay) {
            yield return new WaitForSeconds(this.delay - delay);

        }

        // Gives the time per step. For example, 2 seconds over 2 rounds gives 2 / 16 = 0.125 s.
        // With attackRounds at 0 and a positive attackDuration, the result is infinite and no cell
        // is ever hit.
        float cellDelay = attackDuration / (8 * attackRounds);
        float cellTime = 0;
        float t = 0;
        // The step advances before hitting, so a clockwise sweep first strikes NorthEast and its
        // opposite SouthWest.
        NeighborMask currentNeighbor = NeighborMask.North;
        while(true) {
            // At most one step happens per frame, and cellTime resets to 0. A frame longer than
            // cellDelay therefore delays the sweep instead of skipping cells.
            if(cellTime >= cellDelay) {
                currentNeighbor = GetNextNeighborMask(rotationDir, currentNeighbor);
                currentCell = startCell.GetNeighbor(currentNeighbor);
                DamageCell(currentCell);
                NeighborMask opposite = GetOppisiteNeighborMask(currentNeighbor);
                Cell oppositeCell = startCell.GetNeighbor(opposite);
                DamageCell(oppositeCell);
                cellTime = 0;
            }
            // The end check comes after the step check, so the frame that reaches attackDuration
            // can still land a hit.
            if(t >= attackDuration) {
                break;
            }
            t += Time.deltaTime;
            cellTime += Time.deltaTime;
            yield return null;
        }
        
        // Waits out whatever remains of the skill duration after the pre-delay and the sweep.
        yield return new WaitForSeconds(duration - (attackDuration + this.delay));
    }
    /// <summary>
    /// A null cell, such as a missing neighbor at the room's edge, is ignored. Otherwise the
    /// character reserving the cell takes damage, made critical when the skill type is Critical. A
    /// breakable that is not already broken breaks with the Normal hit type.
    /// </summary>
    void DamageCell(Cell cell)
    {
        if (cell == null) return;
        if (cell.Reserver != null) {
            Character target = cell.Reserver.GetComponent<Character>();
            if (target != null) {
                var damage = GetDamage();
                if(type == Skill.Type.Critical) {
                    damage.MakeCritical();
                }
                DamageVictim(target, damage);
            }
        }
        IBreakable breakable = cell.GetOccupantOfType<IBreakable>();
        if (breakable != null && !breakable.Broken) {
            
                breakable.Break(HitType.Normal);
        }
    }
    /// <summary>
    /// Advances one position around the ring. Clockwise runs N, NE, E, SE, S, SW, W, NW and back to
    /// N, and counterclockwise runs the reverse. The flags are checked in the order written and the
    /// first match wins. A mask matching none gives North.
    /// </summary>
    private NeighborMask GetNextNeighborMask(RotationDirection rotDir, NeighborMask neighborMask)
    {
        if ((neighborMask & NeighborMask.North) == NeighborMask.North) 
         { 
            if(rotDir == RotationDirection.Clockwise) {
                return NeighborMask.NorthEast;
            }
            else {
                return NeighborMask.NorthWest;
            }
         }

        if ((neighborMask & NeighborMask.South) == NeighborMask.South) 
        {
            if (rotDir == RotationDirection.Clockwise) {
                return NeighborMask.SouthWest;
            }
            else {
                return NeighborMask.SouthEast;
            }
        }

        if ((neighborMask & NeighborMask.East) == NeighborMask.East) 
        {
            if (rotDir == RotationDirection.Clockwise) {
                return NeighborMask.SouthEast;
            }
            else {
                return NeighborMask.NorthEast;
            }

        }

        if ((neighborMask & NeighborMask.West) == NeighborMask.West)
        {
            if (rotDir == RotationDirection.Clockwise) {
                return NeighborMask.NorthWest;
            }
            else {
                return NeighborMask.SouthWest;
            }
        }
        if ((neighborMask & NeighborMask.NorthWest) == NeighborMask.NorthWest) 
        {
            if (rotDir == RotationDirection.Clockwise) {
                return NeighborMask.North;
            }
            else {
                return NeighborMask.West;
            }
        }

        if ((neighborMask & NeighborMask.NorthEast) == NeighborMask.NorthEast) 
        {
            if (rotDir == RotationDirection.Clockwise) {
                return NeighborMask.East;
            }
            else {
                return NeighborMask.North;
            }
        }

        if ((neighborMask & NeighborMask.SouthWest) == NeighborMask.SouthWest) 
        {
            if (rotDir == RotationDirection.Clockwise) {
                return NeighborMask.West;
            }
            else {
                return NeighborMask.South;
            }
        }

        if ((neighborMask & NeighborMask.SouthEast) == NeighborMask.SouthEast) 
        {
            if (rotDir == RotationDirection.Clockwise) {
                return NeighborMask.South;
            }
            else {
                return NeighborMask.East;
            }
        }

        return NeighborMask.North;

    }

    /// <summary>
    /// Maps each direction to the one 180 degrees away, checking flags in the same order as
    /// GetNextNeighborMask. A mask matching none gives North.
    /// </summary>
    private NeighborMask GetOppisiteNeighborMask(NeighborMask neighborMask)
    {
        if ((neighborMask & NeighborMask.North) == NeighborMask.North) {
            return NeighborMask.South;
         }

        if ((neighborMask & NeighborMask.South) == NeighborMask.South) {
            return NeighborMask.North; 
        }

        if ((neighborMask & NeighborMask.East) == NeighborMask.East) {
            return NeighborMask.West;
        }

        if ((neighborMask & NeighborMask.West) == NeighborMask.West){
            return NeighborMask.East;
            }

        if ((neighborMask & NeighborMask.NorthWest) == NeighborMask.NorthWest) {
            return NeighborMask.SouthEast;
        }

        if ((neighborMask & NeighborMask.NorthEast) == NeighborMask.NorthEast) {
            return NeighborMask.SouthWest;
        }

        if ((neighborMask & NeighborMask.SouthWest) == NeighborMask.SouthWest){
            return NeighborMask.NorthEast;
        }

        if ((neighborMask & NeighborMask.SouthEast) == NeighborMask.SouthEast) {
           return NeighborMask.NorthWest;
        }

        return NeighborMask.North;

    }

}
