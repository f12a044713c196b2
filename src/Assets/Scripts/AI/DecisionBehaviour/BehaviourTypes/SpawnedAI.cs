/*
 * Gives a freshly spawned character one step off its spawn cell: the first PerformAction moves it
 * to a random empty, walkable neighbour, and every later call returns no action.
 */
using System.Linq;
using UnityEngine;
using Extensions;

public class SpawnedAI : DecisionBehaviour
{
    /// <summary>
    /// Set on the first call even when no free neighbour exists, so the step is never retried.
    /// </summary>
    bool spawned = false;

    public override Action PerformAction()
    {
        if (spawned)
        {
            return null;
        }
        spawned = true;

        var cell = Dungeon.active.grid.WorldToCell(transform.position);
        if (cell == null)
        {
            Debug.LogError("Unable to determine position");
        }

        var cells = cell.GetNeighbors().Where(c => c.IsEmpty && c.Walkable);
        if (cells == null || !cells.Any())
        {
            Debug.LogWarning("No free cell to traverse");
            return null;
        }
        var newCell = cells.TakeOneRandom();
        return new MoveAction { to = newCell, waitForStart = -0.1f, waitForStop = 4 };
    }
}
