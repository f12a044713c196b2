/*
 * Walks the actor to targetCell at about speed units per second. The animator switches from idle
 * to walking for the move and back afterwards.
 */
using System.Collections;
using Extensions;
using UnityEngine;

public class DragonMove : Action
{
    private CharacterMovement2 movement;
    private Animator animator;

    public Cell targetCell;
    public float speed = 1f;
    public override void Init()
    {
        base.Init();
        movement = actor.GetComponent<CharacterMovement2>();
        animator = actor.GetComponent<Animator>();
    }

    public override IEnumerator Perform()
    {
        if (actor == null)
        {
            yield break;
        }
        if (targetCell == null)
        {
            yield break;
        }


        animator.Set(AnimationParameters.IdleBool, false);
        animator.Set(AnimationParameters.WalkBool, true);
        var tr = actor.transform;

        // Duration is distance over speed plus half a second; a cell 3 units away at speed 1 gives
        // 3.5 seconds, used by MoveToCell with a linear curve.
        duration = (targetCell.ToWorld() - tr.position).magnitude / speed;
        duration += 0.5f;
        yield return movement.StartCoroutine(movement.MoveToCell(targetCell, AnimationCurve.Linear(0,0,1,1), null, duration));

        animator.Set(AnimationParameters.WalkBool, false);
        animator.Set(AnimationParameters.IdleBool, true);
    }
}
