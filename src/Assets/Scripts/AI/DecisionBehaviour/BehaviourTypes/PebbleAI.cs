/*
 * Lures a sleeping character toward a pebble thrown into its room. The OnPebbleUse listener
 * records the cell, PerformAction keeps issuing a move there, and Update counts the time spent
 * standing still. Once that count reaches maxStopDuration the behaviour returns no action until
 * another pebble resets it.
 */
using UnityEngine;

[RequireComponent(
    typeof(CharacterMovement2)
)]
public class PebbleAI : DecisionBehaviour
{
    public float waitForStart = 0.1f;
    public float waitForStop = 5;
    Character character;
    CharacterMovement2 movement;
    Cell pebblePosition;
    /// <summary>
    /// Seconds accumulated while not moving since the last pebble, including the pause before
    /// movement starts; e.g. 0.5 s of standing still after arriving ends the lure.
    /// </summary>
    float curStopDuration;
    float maxStopDuration = 0.5f;

    void Awake()
    {
        this.character = GetComponent<Character>();
        if (character == null)
        {
            Debug.LogError("No Character script attached!");
        }

        this.movement = GetComponent<CharacterMovement2>();
        if (movement == null)
        {
            Debug.LogError("No movement script attached!");
        }
    }

    void OnEnable()
    {
        character.OnPebbleUse += OnPebbleUseListener;
    }

    void OnDisable()
    {
        character.OnPebbleUse -= OnPebbleUseListener;
    }

    void OnPebbleUseListener(Cell position)
    {
        if (position == null)
        {
            return;
        }
        var myPos = Dungeon.active.grid.WorldToCell(transform.position);
        if (myPos == null)
        {
            return;
        }
        if (position.room != myPos.room)
        {
            return;
        }

        // Only a sleeping character reacts; an awake one ignores the pebble.
        if (!character.Is(Character.State.Sleeping))
        {
            return;
        }

        pebblePosition = position;
        curStopDuration = 0f;
    }

    public override Action PerformAction()
    {
        if (pebblePosition == null)
        {
            return null;
        }

        if (curStopDuration >= maxStopDuration)
        {
            return null;
        }

        return new MoveAction { to = pebblePosition, waitForStart = this.waitForStart, waitForStop = this.waitForStop };
    }

    void Update()
    {
        if (movement == null)
        {
            return;
        }

        if (curStopDuration < maxStopDuration && !movement.IsMoving)
        {
            curStopDuration += Time.deltaTime;
        }
    }
}
