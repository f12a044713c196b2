/*
 * Fires a projectile at the target as a timed skill. Init caches the actor's Animator and
 * CharacterMovement2. Perform turns the actor toward the target and runs OnPreDelay, which
 * resolves the spawn transform and sets the animation trigger. It then spawns time-conditioned
 * effects in delay order up to delay. Next, OnPostDelay instantiates, configures and throws the
 * projectile, and the remaining effects spawn until duration. The spawnJoint field is set in
 * OnPreDelay and read in OnPostDelay, so the two must run in that order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreLinq;
using Extensions;
using UnityEngine;
using System.Xml.Serialization;

public class RangeAttack : Skill
{

    public GameObject simpleProjectilePrefab;
    public float speed;
    public float projectileDamageRange;
    public float projectileDelay;
    public AnimationCurve heightCurve;
    public string projectileSpawnJoint;

    protected Transform spawnJoint;
    public Vector3 spawnJointOffset;
    protected CharacterMovement2 movement;
    protected Animator animator;

    public List<GameObject> cellSpawns;


    public override void Init()
    {
        base.Init();

        animator = actor.GetComponent<Animator>();
        movement = actor.GetComponent<CharacterMovement2>();
    }

    /// <summary>
    /// Finds a child transform named by projectileSpawnJoint. When none matches, it falls back to
    /// the actor's own transform, so the projectile still has a spawn point.
    /// </summary>
    protected virtual Transform GetSpawnJoint()
    {
        var spawnJoint = actor.transform.Find(projectileSpawnJoint);
        if (spawnJoint == null)
            spawnJoint = actor.transform;
        return spawnJoint;
    }

    protected override bool OnPreDelay()
    {
        if (!base.OnPreDelay())
            return false;

        // This check comes after the base call, so base logic runs even without a target.
        // Returning false makes Perform log a warning and stop.
        if (actor == null || target == null)
            return false;

        spawnJoint = GetSpawnJoint();

        // Trigger animation
        if (animator != null)
        {
            animator.Set(animationTrigger);
        }

        return true;
    }

    /// <summary>
    /// The skill's behaviour. Override to customize/parallelize effects spawning's timing
    /// </summary>
    public override IEnumerator Perform()
    {
        if (actor == null)
        {
            Debug.LogError("Actor is null, cannot proceed.");
            yield break;
        }

        if (target != null)
            yield return movement.StartCoroutine(movement.OrientCoroutine(target.transform.position));

        // 1. Pre delay

        if (!OnPreDelay())
        {
            Debug.LogWarning("Bailing out at OnPreDelay");
            yield break;
        }

        // 1.1 Spawn all effects at OnPreDelay

        var onPreEffects = this.effects.FindAll(p => p.condition == EffectCondition.OnPreDelay);
        foreach (var effect in onPreEffects)
        {
            activeEffects.Add(CreateEffect(effect, null));
        }

        // 1.2 Spawn effects using delay

        var effects = this.effects
                          .FindAll(p => p.condition == EffectCondition.Time)
                          .OrderBy(p => p.delay);

        // Advanced once by hand so that Current holds the earliest effect. The loops below treat a
        // null Current as the end of the sequence.
        var effectEnumerator = effects.GetEnumerator();
        effectEnumerator.MoveNext();

        float elapsedTime = 0;
        // Spawns effects whose delay falls within the pre-delay window, waiting only the gap since
        // the previous spawn. Example: with effect delays 0.2 and 0.5 and delay 0.4, it waits 0.2
        // and spawns the first effect. It then stops at 0.5, which stays as Current for the
        // post-delay loop.
        while (effectEnumerator.Current != null)
        {
            float effectDelay = effectEnumerator.Current.delay;
            if (effectDelay > delay)
                break;

            yield return new WaitForSeconds(effectDelay - elapsedTime);
            elapsedTime = effectDelay;

            activeEffects.Add(CreateEffect(effectEnumerator.Current, null));

            // If we've reached the end of the enumerable, reset it, so that we
            // can re-enumerate effects for the second loop
            if (!effectEnumerator.MoveNext())
            {
                effectEnumerator = effects.GetEnumerator();
                break;
            }
        }

        // Should not happen but just in case to guarantee max delay is applied
        if (elapsedTime < delay)
        {
            // Pads the wait so OnPostDelay fires exactly delay seconds after effects started, even
            // when no effect reached that point.
            yield return new WaitForSeconds(delay - elapsedTime);
            elapsedTime = delay;
        }

        // 2. Post delay

        if (!OnPostDelay())
        {
            Debug.LogWarning("Bailing out at OnPostDelay");
            yield break;
        }

        // 2.1 Spawn effects using delay

        while (effectEnumerator.Current != null)
        {
            // Resumes from the effect left in Current. Delays are measured from the same start as
            // the first loop, so effects between delay and duration spawn after the throw.
            float effectDelay = effectEnumerator.Current.delay;
            if (effectDelay > duration)
                break;

            yield return new WaitForSeconds(effectDelay - elapsedTime);
            elapsedTime = effectDelay;

            activeEffects.Add(CreateEffect(effectEnumerator.Current, null));

            // Prevent from throwing exception
            if (!effectEnumerator.MoveNext())
                break;
        }

        // Should not happen but just in case to guarantee max delay is applied
        if (elapsedTime < duration)
        {
            // Keeps the coroutine alive until duration, so anything waiting on Perform sees the
            // full skill length.
            yield return new WaitForSeconds(duration - elapsedTime);
        }
    }

    protected override bool OnPostDelay()
    {       
        // The target must still exist here, because its current position becomes the projectile's
        // destination.
        if (actor == null || target == null)
            return false;

        if (!base.OnPostDelay())
            return false;

        if (simpleProjectilePrefab == null)
            return false;

        var go = Instantiate(simpleProjectilePrefab, spawnJoint.position, actor.transform.rotation);
        var projectile = go.GetComponent<SimpleProjectile>();
        if (projectile == null)
        {
            // A prefab without SimpleProjectile is destroyed at once rather than left in the
            // scene.
            Destroy(go);
            return false;
        }
        // The object is spawned without a parent, so its localPosition equals its world position
        // and the offset applies in world axes.
        projectile.transform.localPosition += spawnJointOffset;

        var chr = actor.GetComponent<Character>();

        projectile.speed = this.speed;
        projectile.heightCurve = this.heightCurve;
        // Only a position is passed, so the projectile is aimed at where the target stood at this
        // moment. Damage is rolled once, and Throw is called after every field is set.
        projectile.target = target.transform.position;
        projectile.damage = GetDamage();
        projectile.damageRange = projectileDamageRange;
        projectile.thrower = chr;
        projectile.Throw();
        return true;
    }

}
