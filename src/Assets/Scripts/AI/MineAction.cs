/*
 * Performs a mining swing. The actor faces the target's cell and plays the trigger animation when
 * one is set. After delay seconds it plays the mining sound at the target and applies the tool to
 * it.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

public class MineAction : AnimationAction
{
    public InteractiveObject target;
    public InteractiveObject tool;
    public float delay;
    private CharacterMovement2 movement;

    public override void Init()
    {
        base.Init();
        animator = actor.GetComponent<Animator>();
        if (animator == null)
        {
            Debug.LogError("No animator component found!");
        }
        movement = actor.GetComponent<CharacterMovement2>();
        if (movement == null)
        {
            Debug.LogError("No movement behaviour found!");
        }
        if (target == null)
        {
            Debug.LogError("No target set!");
        }
        if (tool == null)
        {
            Debug.LogError("No tool set!");
        }
    }

    public override IEnumerator Perform()
    {
        var targetPosition = target.Owner.ToWorld();
        movement.Orient(targetPosition);
        if (trigger != AnimationParameters.None)
        {
            animator.Set(trigger);
        }
        yield return new WaitForSeconds(delay);
        MasterAudio.PlaySound3DAtVector3(AudioParameters.Mining, targetPosition);
        target.UseWithItem(tool);
        // The second wait makes the whole action last duration seconds; with duration 1 and delay
        // 0.4 it waits 0.6 seconds.
        yield return new WaitForSeconds(duration - delay);
    }
}
