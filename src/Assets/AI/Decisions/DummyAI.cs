/*
 * Training-dummy decision that faces east at start and does nothing on each turn. It plays a hit
 * animation whenever its character takes damage. The damage listener is attached in Init and
 * detached in DeInit, which AutomaticBehaviour calls when this becomes or stops being the current
 * decision.
 */
using UnityEngine;
using Extensions;

public class DummyAI : DecisionBehaviour
{
    private Character character;
    private CharacterMovement2 movement;
    private Animator animator;

    private void Awake()
    {
        character = GetComponent<Character>();
        if (character == null) Debug.LogError("No character attached!");
        movement = GetComponent<CharacterMovement2>();
        if (movement == null) Debug.LogError("No character movement attached!");
        animator = GetComponent<Animator>();
        if (animator == null) Debug.LogError("No animator attached!");
    }

    private void Start()
    {
        // orient towards east direction.
        var cell = Dungeon.active.grid.WorldToCell(transform.position);
        if (cell == null) return;
        var east = cell.GetNeighbor(NeighborMask.East);
        if (east == null) return;

        if (movement != null)
        {
            movement.Orient(east.ToWorld());
        }
    }

    public override void Init()
    {
        character.OnCharacterTakeDamage += OnCharacterTakeDamageListener;
    }

    public override void DeInit()
    {
        character.OnCharacterTakeDamage -= OnCharacterTakeDamageListener;
    }

    /// <summary>
    /// This always returns an action, so once the dummy is current it keeps being chosen, and
    /// decisions with a higher order are never consulted.
    /// </summary>
    public override Action PerformAction()
    {
        // Do nothing
        return new NoAction {duration = 0.5f};
    }

    private void OnCharacterTakeDamageListener(Damage damage)
    {
        // Passes a random value between 0 and 1 to the animator's Blend parameter before the hit
        // trigger fires.
        animator.SetFloat("Blend", Random.Range(0f, 1f));
        animator.Set(AnimationParameters.HitTrigger);
    }
}
