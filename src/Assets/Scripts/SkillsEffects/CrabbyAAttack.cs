/*
 * Melee attack that marks the target's cell during an anticipation phase and then strikes. Perform
 * fixes targetCell before calling OnPreDelay, which needs the cell to orient the actor and place
 * the marker. Timed effects then fire in three windows: up to anticipationDuration, up to
 * _attackDelay (delay plus anticipation) and up to duration. At the end of anticipation it records
 * whether the target is still on the marked cell. OnPostDelay then hits the victim directly or
 * damages whatever overlaps a small circle in front of the actor.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using UnityEngine;

public class CrabbyAAttack : Skill
{
    protected CharacterMovement2 movement;
    protected CombatBehaviour combat;
    protected Character character;
    protected Animator animator;
    protected Character victim;

    public AnimationParameters anticipationTrigger;

    private float _attackDelay;
    public float hitAreaRadius = 0.1f;
    public float anticipationDuration = 1f;
    public GameObject attackMarkerPrefab;
    private StopEvent markerStopEvent;

    private Cell targetCell;
    private bool hit = true;
    public float latentDuration = 0.5f;

    public override void Init()
    {
        base.Init();
        animator = actor.GetComponent<Animator>();
        character = actor.GetComponent<Character>();
        movement = actor.GetComponent<CharacterMovement2>();
        combat = actor.GetComponent<CombatBehaviour>();

        // Needs target set before Init; the victim is fixed here for the whole skill.
        victim = target.GetComponent<Character>();
        _attackDelay = delay + anticipationDuration;
    }

    protected override bool OnPreDelay()
    {
        if (target == null) return false;

        if (movement != null)
        {
            movement.Orient(targetCell.ToWorld());
        }

        if (animator != null)
        {
            animator.Set(anticipationTrigger);
        }

        if (attackMarkerPrefab != null)
        {
            markerStopEvent = new StopEvent();
            Targeting.TargetCell(targetCell, attackMarkerPrefab, anticipationDuration, latentDuration, markerStopEvent);
        }

        return base.OnPreDelay();
    }

    protected override bool OnPostDelay()
    {
        if (actor == null || target == null)
        {
            return false;
        }

        if (victim != null && hit)
        {
            DamageVictim(victim, GetDamage());
        }
        else
        {
            // Used when the target left the marked cell: a circle of hitAreaRadius one unit ahead
            // of the actor damages every other character whose world hitbox it touches.
            Vector3 center = actor.transform.position + actor.transform.forward;
            foreach (Character ch in Dungeon.active.Characters)
            {
                if (character == ch)
                {
                    continue;
                }

                if (Utils.IntersectsCircleRect(new Circle(center, hitAreaRadius), ch.HitBoxWorld))
                {
                    DamageVictim(ch, GetDamage());
                }
            }
        }

        return true;
    }

    public override IEnumerator Perform()
    {
        if (actor == null)
        {
            Debug.LogError("Actor is null, cannot proceed.");
            yield break;
        }

        if (movement == null) yield break;

        targetCell = Dungeon.active.grid.WorldToCell(target.transform.position);

        yield return movement.StartCoroutine(movement.OrientCoroutine(targetCell.ToWorld()));

        if (!OnPreDelay())
        {
            Debug.LogWarning("Bailing out at OnPreDelay");
            yield break;
        }

        var eff = effects.FindAll(p => p.condition == EffectCondition.OnPreDelay);

        foreach (SkillsEffect p in eff)
        {
            activeEffects.Add(CreateEffect(p, null));
        }

        var active = effects.FindAll(p => p.condition == EffectCondition.Time).OrderBy(p => p.delay);

        var effectEnumerator = active.GetEnumerator();

        effectEnumerator.MoveNext();

        // This local shadows the inherited delay and counts seconds since OnPreDelay; each wait
        // covers only the gap to the next effect. Example with anticipationDuration 1, delay 0.5,
        // duration 2.5 and effects at 0.3, 1.2 and 2.0: 0.3 fires, then the hit check runs at 1.0.
        // Next 1.2 fires, OnPostDelay runs at 1.5 and 2.0 fires, then the final wait runs to 3.5.
        float delay = 0f;
        while (effectEnumerator.Current != null)
        {
            float newDelay = effectEnumerator.Current.delay;
            if (newDelay > anticipationDuration)
            {
                break;
            }
            
            yield return new WaitForSeconds(newDelay - delay); 
            delay = newDelay;
            activeEffects.Add(CreateEffect(effectEnumerator.Current, null));
            // When every timed effect has fired, the enumerator is swapped for a fresh, unadvanced
            // one, which the later loops check through Current.
            if (!effectEnumerator.MoveNext())
            {
                effectEnumerator = active.GetEnumerator();
                break;
            }
        }

        if (delay <= anticipationDuration)
        {
            yield return new WaitForSeconds(anticipationDuration - delay);
            delay = anticipationDuration;
            
            if (target == null)
            {
                hit = false;
            }
            else 
            {
                // The hit is decided at the end of anticipation, by whether the target is still
                // within hitAreaRadius of the marked cell's centre.
                hit = (targetCell.ToWorld() - target.transform.position).magnitude < hitAreaRadius;
            }
            
            animator.Set(animationTrigger);
        }

        while (effectEnumerator.Current != null)
        {
            float newDelay = effectEnumerator.Current.delay;
            if (newDelay > _attackDelay)
            {
                break;
            }
            
            yield return new WaitForSeconds(newDelay - delay); 
            delay = newDelay;
            activeEffects.Add(CreateEffect(effectEnumerator.Current, null));
            if (!effectEnumerator.MoveNext())
            {
                effectEnumerator = active.GetEnumerator();
                break;
            }
        }

        if (delay < _attackDelay)
        {
            yield return new WaitForSeconds(_attackDelay - delay);
            delay = _attackDelay;
        }

        if (!OnPostDelay())
        {
            Debug.LogWarning("Bailing out at OnPostDelay");
            yield break;
        }

        while (effectEnumerator.Current != null)
        {
            float newDelay = effectEnumerator.Current.delay;
            if (newDelay > duration)
            {
                break;
            }

            yield return new WaitForSeconds(newDelay - delay);
            delay = newDelay;
            activeEffects.Add(CreateEffect(effectEnumerator.Current, null));
            if (!effectEnumerator.MoveNext())
            {
                break;
            }
        }

        // Total run time counts anticipation on top of duration.
        float adjDuration = duration + anticipationDuration;

        if (delay < adjDuration)
        {
            yield return new WaitForSeconds(adjDuration - delay);
        }

        if (target != null)
        {
            yield return movement.StartCoroutine(movement.OrientCoroutine(target.transform.position));
        }
    }
    
    public override void DeInit()
    {
        base.DeInit();

        if (markerStopEvent == null) return;
        
        // Stops the cell marker started in OnPreDelay when the skill is torn down.
        markerStopEvent.Stop();
        markerStopEvent = null;
    }
}
