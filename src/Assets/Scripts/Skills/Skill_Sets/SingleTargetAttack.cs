/*
 * Performs a melee strike. Perform turns the actor toward the target, and OnPreDelay sets the
 * animation trigger and can slide the actor forward along positionCurve. Time-conditioned effects
 * spawn up to delay. OnPostDelay then resolves the hit one unit in front of the actor, and the
 * remaining effects spawn until duration. The hit damages the cached victim if its hitbox overlaps
 * a circle of hitAreaRadius there, otherwise any other character overlapping it, and breaks an
 * unbroken breakable in that cell. The victim is cached only in Init, so target must be set before
 * Init.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using MoreLinq;
using UnityEngine;

public class SingleTargetAttack : Skill
{
    protected Character character;
    protected CharacterMovement2 movement;
    protected Animator animator;
    /// <summary>
    /// Set only when a target exists at Init. When null, OnPostDelay takes the area-only branch.
    /// </summary>
    protected Character victim;

    public AnimationCurve positionCurve;
    public float hitAreaRadius = 0.25f;
    /// <summary>
    /// Added to the actor-to-target distance when sliding forward. Negative values stop short of
    /// the target.
    /// </summary>
    public float distanceOffset;

    public override void Init()
    {
        base.Init();

        character = actor.GetComponent<Character>();
        animator = actor.GetComponent<Animator>();
        movement = actor.GetComponent<CharacterMovement2>();


        if (target != null)
        {
            victim = target.GetComponent<Character>();
        }
    }

    protected override bool OnPreDelay()
    {
        if (animator == null || character == null)
            return false;

        animator.Set(animationTrigger);

        // A curve with no keys skips the slide. Distance is measured now: a target 3 units away
        // with distanceOffset -1 passes 2 to TranslateForward, spread over duration.
        if (movement != null && target != null && positionCurve.length > 0)
        {
            var distance = (target.transform.position - actor.transform.position).magnitude;
            movement.TranslateForward(distance + distanceOffset, duration, positionCurve, null);
        }

        return base.OnPreDelay();
    }

    protected override bool OnPostDelay()
    {
        if (actor == null)
            return false;

        if (victim != null)
        {
            Vector3 hitPosition = actor.transform.position + actor.transform.forward;
            // A miss on the cached victim still lets the swing land. Every character except the
            // attacker that overlaps the circle takes damage, each with its own GetDamage roll.
            if (Utils.IntersectsCircleRect(new Circle(hitPosition, hitAreaRadius), victim.HitBoxWorld))
            {
                DamageVictim(victim, GetDamage());
            }
            else
            {
                // This is for cases in which the target has already moved
                // This adds thrill
                foreach (var target in Dungeon.active.Characters)
                {
                    if (character == target)
                        continue;

                    if (Utils.IntersectsCircleRect(new Circle(hitPosition, hitAreaRadius), target.HitBoxWorld))
                    {
                        DamageVictim(target, GetDamage());
                    }
                }
            }

            // Breakables in the hit cell are struck whether or not a character was hit. Broken is
            // checked first, so a broken one is not hit again.
            var hitCell = Dungeon.active.grid.WorldToCell(hitPosition);
            if (hitCell != null)
            {
                var breakable = hitCell.GetOccupantOfType<IBreakable>();
                if (breakable != null)
                {
                    if (!breakable.Broken)
                        breakable.Break(HitType.Normal);
                }
            }
        }
        else
        {
            // Without a victim the strike is purely area-based, the same as the miss path above.
            Vector3 hitPosition = actor.transform.position + actor.transform.forward;
            foreach (var target in Dungeon.active.Characters)
            {
                if (character == target)
                    continue;

                if (Utils.IntersectsCircleRect(new Circle(hitPosition, hitAreaRadius), target.HitBoxWorld))
                {
                    DamageVictim(target, GetDamage());
                }
            }

            var hitCell = Dungeon.active.grid.WorldToCell(hitPosition);
            if (hitCell != null)
            {
                var breakable = hitCell.GetOccupantOfType<IBreakable>();
                if (breakable != null)
                {
                    if (!breakable.Broken)
                        breakable.Break(HitType.Normal);
                }
            }
        }


        // Returns true even when nothing was hit, so Perform goes on to spawn the later effects.
        return true;
    }

    public override IEnumerator Perform()
    {
        if (actor == null)
        {
            Debug.LogError("Actor is null, cannot proceed.");
            yield break;
        }

        // Orient the character immediately
        if (target != null && movement != null)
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
                          
        var effectEnumerator = effects.GetEnumerator();
        effectEnumerator.MoveNext();

        // This local shadows the field. this.delay is the pre-delay length, while delay here is
        // the time elapsed since effects began. Example: with this.delay 0.3 and effect delays
        // 0.1, 0.25 and 0.6, it waits 0.1, spawns, waits 0.15, spawns, stops at 0.6, then pads
        // 0.05.
        float delay = 0;
        while (effectEnumerator.Current != null)
        {
            float newDelay = effectEnumerator.Current.delay;
            if (newDelay > this.delay)
                break;

            yield return new WaitForSeconds(newDelay - delay);
            delay = newDelay;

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
        if (delay < this.delay)
        {
            // Makes OnPostDelay fire exactly this.delay after effects began, whatever the effect
            // delays were.
            yield return new WaitForSeconds(this.delay - delay);
            delay = this.delay;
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
            // Resumes from the effect that passed this.delay. Effects with a delay beyond duration
            // never spawn.
            float newDelay = effectEnumerator.Current.delay;
            if (newDelay > duration)
                break;

            // Waits only the gap since the previous spawn, on the same clock as the pre-delay
            // loop.
            yield return new WaitForSeconds(newDelay - delay);
            delay = newDelay;

            activeEffects.Add(CreateEffect(effectEnumerator.Current, null));

            // Prevent from throwing exception
            if (!effectEnumerator.MoveNext())
                break;
        }

        // Should not happen but just in case to guarantee max delay is applied
        if (delay < duration)
            yield return new WaitForSeconds(duration - delay);
    }
}
