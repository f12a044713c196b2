/*
 * Runs the base SimpleEffect setup, then waits delay seconds and sets the trigger parameters on
 * this object's Animator, if it has one.
 */
using System.Collections;
using Extensions;
using UnityEngine;

public class DelayedEffect : SimpleEffect {
    public AnimationParameters trigger;
    public float delay = 0.0f;
    private Animator animator;
    public override void CreateEffect() {
        base.CreateEffect();
        animator = GetComponent<Animator>();
        StartCoroutine(DelayEffect());
    }
    protected IEnumerator DelayEffect() {
        yield return new WaitForSeconds(delay);
        if (animator != null) {
            animator.Set(trigger);
        }
    }

}
