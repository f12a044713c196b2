/*
 * Decides when an enemy first notices the player. While the player shares its room, it returns a
 * single AlertAction. It then returns nothing until the player leaves the room and comes back.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(CharacterMovement2), typeof(CombatBehaviour))]
public class AlertAI : DecisionBehaviour
{
    public float alertDuration = 0.5f;
    public float alertRandomDuration = 1f;
    public System.Action OnAlert;
    private Character character;
    public GameObject alertEffectPrefab;

    private enum AlertState { Idle, Alert }
    private AlertState state;

    private void Awake()
    {
        character = GetComponent<Character>();
        if (character == null) Debug.LogError("No character script attached!");
    }

    public override Action PerformAction()
    {
        if (Dungeon.active == null || Dungeon.active.Character == null) return null;
        var player = Dungeon.active.Character.gameObject;
        if (!Dungeon.active.InSameRoom(this.gameObject, player))
        {
            // Resetting here lets the alert fire again the next time the player enters this room.
            state = AlertState.Idle;
            return null;
        }

        if (state == AlertState.Idle)
        {
            state = AlertState.Alert;

            // Total delay lies between alertDuration and alertDuration plus alertRandomDuration;
            // with the defaults, a roll of 0.3 gives 0.8 seconds.
            var alertDuration = this.alertDuration + UnityEngine.Random.Range(0f, alertRandomDuration);
            var alert = new AlertAction();
            alert.thought = Thought.Alert;
            alert.duration = alertDuration;
            alert.target = player;
            alert.callback = OnAlert;
            alert.effectPrefab = this.alertEffectPrefab;
            return alert;
        }
        return null;
    }
}
