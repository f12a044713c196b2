/*
 * Decides each step for this character: while an attack runs it waits, in attack range it attacks,
 * and when its target is nearer than targetRange it moves to a walkable floor cell of its room
 * that is far from that target. Each decision returns an Action that uses interval, waitForStart
 * and waitForStop, or null when there is no target, no cell or no destination.
 */
using System.Linq;
using UnityEngine;
using Extensions;

public class ForgCAI : DecisionBehaviour
{
    Character character;
    CombatBehaviour combat;
    CharacterMovement2 movement;
    public float interval = 0.5f;
    public float waitForStart = 0.1f;
    public float waitForStop = 5;
    public float targetRange;

    void Awake()
    {
        character = GetComponent<Character>();
        if (character == null)
        {
            Debug.LogError("No character script attached!");
        }
        combat = GetComponent<CombatBehaviour>();
        if (combat == null)
        {
            Debug.LogError("No combat script attached!");
        }
        movement = GetComponent<CharacterMovement2>();
        if (movement == null)
        {
            Debug.LogError("No movement script attached!");
        }
    }

    public override Action PerformAction()
    {
        if (combat.IsAttacking)
        {
            return new NoAction { duration = interval };
        }

        var target = CombatAI.ChooseTarget(this.gameObject);
        if (target == null)
        {
            return null;
        }

        if (CombatAI.TargetInRange(target, combat))
        {
            combat.StickyAttack(target.gameObject);
            return new NoAction { duration = interval };
        }

        var toTarget = target.transform.position - transform.position;
        // At or beyond targetRange the character only waits, so the move below happens only for a
        // target that is outside attack range but closer than targetRange.
        if (toTarget.magnitude >= targetRange)
        {
            return new NoAction { duration = interval };
        }

        var cell = Dungeon.active.grid.WorldToCell(transform.position);
        if (cell == null)
        {
            return null;
        }

        var cells = cell.room.floors.Where(c => c.Walkable);
        // Ranks the room's walkable floors by squared distance from the target, keeping the top
        // five, and picks one at random. The squared distance gives the same order as true
        // distance.
        var farthestCells = cells.OrderByDescending(c => (c.ToWorld() - target.transform.position).sqrMagnitude).Take(5);
        var movCell = farthestCells.TakeOneRandom();

        if (movCell == cell)
        {
            movCell = cells.TakeOneRandom();
        }

        if (movCell == null)
        {
            return null;
        }

        return new MoveAction { to = movCell, waitForStart = waitForStart, waitForStop = waitForStop };
    }
}
