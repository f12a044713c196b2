/*
 * Makes the character dart in straight lines across its room a limited number of times, then wait
 * for an attack. Each PerformAction picks a random compass direction, runs as far as the room
 * allows and spends one of movesLeft. When the moves run out it returns no action. The count is
 * refilled when the combat component's OnAfterUseSkill event reports an offensive skill.
 */
using UnityEngine;
using Extensions;

public class PestAI : DecisionBehaviour
{
    public float interval = 0.5f;
    public int movesBeforeAttack = 3;
    Character target;
    Character character;
    CombatBehaviour combat;
    CharacterMovement2 movement;
    /// <summary>
    /// Moves remaining before the pest stops roaming; refilled to movesBeforeAttack after an
    /// offensive skill or when no target exists.
    /// </summary>
    int movesLeft;

    void Awake()
    {
        character = GetComponent<Character>();
        if (character == null)
        {
            Debug.LogError("No character script attached!");
        }
        movement = GetComponent<CharacterMovement2>();
        if (movement == null)
        {
            Debug.LogError("No movement script attached!");
        }
        combat = GetComponent<CombatBehaviour>();
        if (combat == null)
        {
            Debug.LogError("No combat script attached!");
        }

        movesLeft = movesBeforeAttack;
    }

    void OnEnable()
    {
        combat.OnAfterUseSkill += OnUseSkillListener;
    }

    void OnDisable()
    {
        combat.OnAfterUseSkill -= OnUseSkillListener;
    }

    void OnUseSkillListener(Skill skill)
    {
        if (skill.aggr == Skill.Aggression.Offensive)
        {
            movesLeft = movesBeforeAttack;
        }
    }

    public override Action PerformAction()
    {
        if (combat.IsAttacking)
        {
            return new NoAction { duration = interval };
        }

        if (movesLeft <= 0)
        {
            return null;
        }

        // Having no target resets the move budget, so the next target gets the full number of
        // dashes.
        this.target = CombatAI.ChooseTarget(gameObject);

        if (this.target == null)
        {
            movesLeft = movesBeforeAttack;
            return null;
        }

        var current = Dungeon.active.grid.WorldToCell(transform.position);
        if (current == null)
        {
            return null;
        }

        // Up to eleven random directions are tried, and a draw that yields no cell or the current
        // cell is discarded. If every draw gives null, a random neighbour is used instead.
        Cell movCell = null;
        for (var i = 0; i <= 10; i++)
        {
            movCell = GetMovementCell(current);
            if (movCell == null || movCell == current)
            {
                continue;
            }
            break;
        }

        if (movCell == null)
        {
            movCell = current.GetNeighbors().TakeOneRandom();
        }

        movesLeft--;

        return new MoveAction { to = movCell, waitForStart = -1, waitForStop = 0.5f };
    }

    Cell GetMovementCell(Cell current)
    {
        var i = Random.Range(0, 8);
        if (i <= 0)
        {
            return GetMaxCellInDirection(current, NeighborMask.North);
        }

        if (i == 1)
        {
            return GetMaxCellInDirection(current, NeighborMask.NorthEast);
        }

        if (i == 2)
        {
            return GetMaxCellInDirection(current, NeighborMask.East);
        }

        if (i == 3)
        {
            return GetMaxCellInDirection(current, NeighborMask.SouthEast);
        }

        if (i == 4)
        {
            return GetMaxCellInDirection(current, NeighborMask.South);
        }

        if (i == 5)
        {
            return GetMaxCellInDirection(current, NeighborMask.SouthWest);
        }

        if (i == 6)
        {
            return GetMaxCellInDirection(current, NeighborMask.West);
        }

        if (i == 7)
        {
            return GetMaxCellInDirection(current, NeighborMask.NorthWest);
        }

        return null;
    }

    /// <summary>
    /// Walks the cells along the direction and returns the last one that is still in the starting
    /// room, walkable and not a door. For cells A and B walkable and C a door it returns B, and it
    /// returns null if the first cell already fails.
    /// </summary>
    public Cell GetMaxCellInDirection(Cell current, NeighborMask direction, int maxDist = 100)
    {
        var cells = Dungeon.active.grid.GetNeighborsAlongDistance(current, direction, maxDist);

        Cell prev = null;
        foreach (var c in cells)
        {
            if (c == null || c.room != current.room)
            {
                break;
            }
            if (!c.Walkable || c.IsType(Cell.Type.Door))
            {
                break;
            }
            prev = c;
        }

        return prev;
    }
}
