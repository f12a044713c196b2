/*
 * Sends the character to a random floor cell of its current room that holds a gold occupant, and
 * returns no action when the room has none.
 */
using System.Linq;
using UnityEngine;
using Extensions;

public class GatherGoldAI : DecisionBehaviour
{
    public override Action PerformAction()
    {
        var cell = Dungeon.active.grid.WorldToCell(transform.position);
        var cells = cell.room.floors.Where(c => c.GetOccupantOfType<GoldBehaviour>() != null);
        if (cells.IsNullOrEmpty())
        {
            return null;
        }

        var movCell = cells.TakeOneRandom();
        return new MoveAction { to = movCell, waitForStop = float.MaxValue };
    }
}
