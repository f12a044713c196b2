/*
 * Each decision moves the character toward the grid cell currently under the target chosen by
 * CombatAI, so the destination is refreshed on every call; with no target it returns no action.
 */
using UnityEngine;

[RequireComponent(
    typeof(CharacterMovement2),
    typeof(CombatBehaviour))]
public class FollowAI : DecisionBehaviour
{
    Character character;
    CharacterMovement2 movement;

    void Awake()
    {
        this.character = GetComponent<Character>();
        if (character == null)
        {
            Debug.LogError("No character script attached!");
        }
        movement = GetComponent<CharacterMovement2>();
        if (movement == null)
        {
            Debug.LogError("No movement script attached!");
        }
    }

    public override Action PerformAction()
    {
        var target = CombatAI.ChooseTarget(this.gameObject);
        if (target != null)
        {
            // The target's world position is snapped to a cell because MoveAction takes a cell as
            // its destination.
            var cell = Dungeon.active.grid.WorldToCell(target.transform.position);
            return new MoveAction { to = cell, waitForStop = -1, waitForStart = 0.1f };
        }
        return null;
    }
}
