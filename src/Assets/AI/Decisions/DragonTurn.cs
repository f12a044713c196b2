/*
 * Turns the actor toward the target position, then holds for duration seconds so the turn fills
 * its time slot.
 */
using System.Collections;
using UnityEngine;

public class DragonTurn : Action
{
    private CharacterMovement2 movement;
    public Vector3 target;

    public override void Init()
    {
        base.Init();
        movement = actor.GetComponent<CharacterMovement2>();
    }

    public override IEnumerator Perform()
    {
        if (actor == null)
        {
            yield break;
        }

        movement.Orient(target);
        yield return new WaitForSeconds(duration);
    }
}
