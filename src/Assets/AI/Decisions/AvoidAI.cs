/*
 * Moves a character one cell away from the player after it has been hit or missed. Damage events
 * set a flag, and the next PerformAction call consumes it. It then returns a MoveAction to the
 * walkable neighbor farthest from the player, or null so that other decisions can act.
 */
using System.Linq;
using MoreLinq;
using UnityEngine;
using Extensions;

public class AvoidAI : DecisionBehaviour
{
    private Character character;
    /// <summary>
    /// Both damage listeners set this and PerformAction clears it, so each hit or miss produces at
    /// most one avoiding move.
    /// </summary>
    bool takenHit;
    private void Awake()
    {
        character = GetComponent<Character>();
        if (character == null) Debug.LogError("No character attached!");
    }

    private void OnEnable()
    {
        character.OnCharacterTakeDamage += OnCharacterTakeDamageListener;
        character.OnCharacterMissedDamage += OnCharacterMissedDamageListener;
    }

    private void OnDisable()
    {
        character.OnCharacterTakeDamage -= OnCharacterTakeDamageListener;
        character.OnCharacterMissedDamage -= OnCharacterMissedDamageListener;
    }
    private void OnCharacterTakeDamageListener(Damage damage)
    {
        takenHit = true;
    }
    private void OnCharacterMissedDamageListener()
    {
        takenHit = true;
    }
    public override Action PerformAction()
    {
        if (!takenHit)
        {
            return null;
        }
        takenHit = false;
        var cell = Dungeon.active.grid.WorldToCell(transform.position);
        var playerCell = Dungeon.active.grid.WorldToCell(Dungeon.active.Player.transform.position);
        if (cell == null || playerCell == null) return null;
        var choices = cell.GetNeighbors().Where(c => c.Walkable).ToList();
        if (choices == null || !choices.Any())
        {
            return null;
        }


        // Negating the squared distance makes MinBy pick the farthest cell. For example, neighbors
        // at squared distances 4 and 9 score -4 and -9, so the one at 9 wins.
        var moveCell = choices.MinBy(c => (playerCell.ToWorld() - c.ToWorld()).sqrMagnitude * -1f);

        // Last option;
        if (moveCell == null)
        {
            moveCell = choices.TakeOneRandom();
            if (moveCell == null) return null;
        }

        var action = new MoveAction();
        action.to = moveCell;
        action.waitForStart = 0.1f;
        action.waitForStop = 4f;
        return action;
    }
}
