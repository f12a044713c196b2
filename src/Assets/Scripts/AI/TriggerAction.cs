/*
 * Plays an animation trigger and optionally spawns an effect parented to the actor. After delay
 * seconds it calls Trigger on the target cell, then waits out the rest of duration and removes the
 * effect.
 */
using System.Collections;
using UnityEngine;

public class TriggerAction : AnimationAction
{
    public float delay;
    [HideInInspector]
    public Cell target;
    public GameObject effectPrefab;
    public float effectDelay;

    private CharacterMovement2 movement;

    public override void Init()
    {
        base.Init();
        movement = actor.GetComponent<CharacterMovement2>();
        if (movement == null) Debug.LogError("No movement component attached!");
    }

    public override IEnumerator Perform()
    {
        if (target != null)
        {
            movement.Orient(target.ToWorld());
        }
        if (trigger != AnimationParameters.None)
        {
            animator.Set(trigger);
        }

        if (effectDelay < delay && effectDelay > 0f) yield return new WaitForSeconds(effectDelay);

        // Splits delay so the cell is always triggered at delay seconds. For example, delay 1 with
        // effectDelay 0.3 waits 0.3, spawns the effect, then waits 0.7. An effectDelay of zero, or
        // of at least delay, spawns the effect at once.
        float wait = effectDelay < delay && effectDelay > 0f ? delay - effectDelay : delay;
        GameObject effect = null;
        if (effectPrefab != null)
        {
            effect = GameObject.Instantiate(effectPrefab, actor.transform.position, actor.transform.rotation);
            effect.transform.parent = actor.transform;
        }
        yield return new WaitForSeconds(wait);
        if (target != null)
        {
            target.Trigger(actor);
        }
        yield return new WaitForSeconds(duration - delay);
        if (effect != null) GameObject.Destroy(effect);
    }
}
