/*
 * Makes a shopkeeper idle or wander to random floor cells of its room. Start marks as excluded the
 * cells holding the shop or the camp exit, plus their neighbours. Each PerformAction then either
 * idles for one to five seconds or picks a floor cell that is not excluded and is neither the
 * player's cell nor one of its neighbours.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Extensions;

[RequireComponent(typeof(Character))]
public class ShopKeeperAI : DecisionBehaviour
{
    Character character;
    CharacterMovement2 movement;
    /// <summary>
    /// Built once in Start; if no room was found it stays null, and the filter in PerformAction
    /// then rejects every cell.
    /// </summary>
    List<Cell> excluCells;
    Room room;

    void Awake()
    {
        this.character = GetComponent<Character>();
        if (this.character == null)
        {
            Debug.LogError("No character script attached!");
        }
        this.movement = GetComponent<CharacterMovement2>();
        if (movement == null)
        {
            Debug.LogError("No movement script attached!");
        }
    }

    void Start()
    {
        room = Dungeon.active.grid.WorldToRoom(transform.position);
        if (room == null)
        {
            return;
        }
        excluCells = new List<Cell>();
        foreach (var c in room.floors)
        {
            if (c.GetOccupantOfType<ShoppyBehaviour>() || c.GetOccupantOfType<CampExitBehaviour>())
            {
                excluCells.Add(c);
                // Neighbours may be added more than once when occupied cells are adjacent; the
                // Contains checks are unaffected.
                excluCells.AddRange(c.GetNeighbors(NeighborMask.All));
            }
        }
    }

    public override Action PerformAction()
    {
        if (movement == null)
        {
            return null;
        }

        if (Random.Range(1f, 0f) < 0.5f)
        {
            return new NoAction { duration = Random.Range(1f, 5f) };
        }

        // The room is looked up again here, while excluCells came from the room found in Start.
        var room = Dungeon.active.grid.WorldToRoom(transform.position);
        if (room == null)
        {
            return null;
        }

        var pExcluCells = new List<Cell>();
        if (Dungeon.active.Player != null)
        {
            var playerCell = Dungeon.active.grid.WorldToCell(Dungeon.active.PlayerPosition);
            if (playerCell != null)
            {
                pExcluCells.Add(playerCell);
                pExcluCells.AddRange(playerCell.GetNeighbors(NeighborMask.All));
            }
        }

        var target = room.floors.Where(c => excluCells != null && !excluCells.Contains(c) && pExcluCells != null && !pExcluCells.Contains(c)).TakeOneRandom();
        if (target == null)
        {
            return null;
        }

        return new MoveAction { to = target, waitForStart = 0.1f, waitForStop = 5, duration = 30 };
    }
}
