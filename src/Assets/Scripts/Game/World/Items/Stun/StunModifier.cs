/*
 * Stuns a character for a set time, subject to a chance roll. Init caches components and must run
 * before Apply, which uses them. Apply disables the character through IDisable, raises Stunned,
 * drives the stun animation, shows a thought, snaps the character to its grid cell and starts a
 * timer. When the timer ends it calls DeInit, which re-enables the character.
 */
using UnityEngine;
using Extensions;
using Gameplay.UI;

public class StunModifier : Modifier {

    public float duration;
    public float chance;

    protected AutomaticBehaviour auto;
    protected CharacterMovement2 movement;
    protected Animator animator;
    protected IDisable cDisable;
    private NotificationStop stop;
    public StunModifier(float duration, float chance = 1.0f) {
        this.duration = duration;
        this.chance = chance;
    }

    public override void Init() {

        auto = target.GetComponent<AutomaticBehaviour>();
        movement = target.GetComponent<CharacterMovement2>();
        animator = target.GetComponent<Animator>();
        cDisable = target.GetComponent<IDisable>();
        if (cDisable == null) {
            Debug.LogError("No disable interface found!");
        }
    }

    public override bool Apply() {
        

    
        if (!base.Apply()) {
            return false;
        }
        // The roll comes after base.Apply. Chance 1 always stuns, since Range never returns above
        // 1, while chance 0.25 fails on a roll of 0.6.
        if (Random.Range(0.0f, 1.0f) > chance) {
            return false;
        }

        cDisable.Disable();
        target.RaiseState(Character.State.Stunned);

        if (animator != null) {
            // Only heroes get the trigger, but every animated target gets the bool, which DeInit
            // clears.
            if (target.side == Character.Side.Heroes) {
                animator.Set(AnimationParameters.StunTrigger);
            }
            animator.Set(AnimationParameters.StunBool, true);
        }


        stop = new NotificationStop();
        Notifications.ShowThought(Thought.Stunned, target.gameObject, stop);

        if (movement != null) {
            // Moves the character to the grid cell that holds its current position.
            movement.Teleport(Dungeon.active.grid.WorldToCell(target.transform.position), 0f, 0.15f);
        }

        target.StartCoroutine(ApplyCoroutine());

        return true;
    }

    public override void DeInit() {

        // If there is no target when the timer ends, nothing is undone.
        if (target == null) {
            return;
        }

        target.RemoveState(Character.State.Stunned);

        if (stop != null) {
            stop.stop = true;
        }

        if (animator != null) {
            animator.Set(AnimationParameters.StunBool, false);
        }

        cDisable.Enable();
        base.DeInit();
    }

    public override Character.State GetSupportedStates() {
        return Character.State.NonBlocking;
    }

   

    System.Collections.IEnumerator ApplyCoroutine() {
        yield return new WaitForSeconds(duration);
       
        DeInit();
    }


}
