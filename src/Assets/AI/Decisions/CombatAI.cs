/*
 * Keeps a character fighting its target. Each PerformAction call re-chooses the target and starts
 * a sticky attack when one is not already running; otherwise it returns a NoAction lasting
 * interval seconds before it is polled again. A cell-entered listener halts movement once the
 * target is in range, so approaching ends at attack distance. The listener is attached in OnEnable
 * and removed in OnDisable, which needs movement resolved in Awake first.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(CharacterMovement2), typeof(CombatBehaviour))]
public class CombatAI : DecisionBehaviour
{
    private Character character;
    private CharacterMovement2 movement;
    private CombatBehaviour combat;

    private Character target;
    public float interval = 0.5f;

    private void Awake()
    {
        character = GetComponent<Character>();
        if (character == null) Debug.LogError("No character script attached!");
        movement = GetComponent<CharacterMovement2>();
        if (movement == null) Debug.LogError("No movement script attached!");
        combat = GetComponent<CombatBehaviour>();
        if (combat == null) Debug.LogError("No combat script attached!");
    }

    private void OnEnable()
    {
        movement.OnCellEntered += OnCellEnteredListener;
    }

    private void OnDisable()
    {
        movement.OnCellEntered -= OnCellEnteredListener;
    }

    private void OnCellEnteredListener(Cell cell, MovementArgs args)
    {
        // Stopping the step through args keeps the character from walking past a target already
        // within attack range.
        if (target != null && TargetInRange(target, combat))
        {
            args.Stop();
        }
    }

    public override Action PerformAction()
    {
        target = ChooseTarget(gameObject, target);
        if (target == null)
        {
            // With no target, a running skill is left to finish while polling continues. An
            // ordinary attack is cancelled along with movement, and returning null gives the turn
            // to other decisions.
            if (combat.IsUsingSkill())
            {
                // try again later?
                return new NoAction{duration = interval};
            }
            else if (combat.IsAttacking)
            {
                combat.StopBehaviour();
                movement.Stop();
            }
            return null;
        }
        else
        {
            // Keep attacking.
            if (combat.IsAttacking)
            {
                // try again later
                return new NoAction{duration = interval};
            }

            // play a random attack 
            combat.StickyAttack(target.gameObject);
            // try again later
            return new NoAction{duration = interval};
        }

    }

    /// <summary>
    /// Keeps the previous target while it is alive and in the actor's room. Otherwise it falls back
    /// to the active dungeon's player, or to null when the player is in another room.
    /// </summary>
    public static Character ChooseTarget(GameObject actor, Character target = null)
    {
        if (target != null && Dungeon.active.InSameRoom(actor, target.gameObject) && !target.Is(Character.State.Dead))
        {
            return target;
        }

        if (Dungeon.active == null || Dungeon.active.Character == null) return null;
        var player = Dungeon.active.Character.gameObject;
        if (!Dungeon.active.InSameRoom(actor, player))
        {
            return null;
        }
        return Dungeon.active.Character;
    }

    public static bool TargetInRange(Character target, CombatBehaviour combat)
    {
        if (target == null) return false;
        return combat.TargetInRange(target, false);
    }
}
