using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using MoreLinq;
using UnityEngine;

// This attack skill differs from SingleTargetAttack by the fact that it won't move
// the character forward.
public class SingleTargetAnticipationAttack : Skill
{
    protected CharacterMovement2 movement;
    protected CombatBehaviour combat;
    protected Animator animator;
    protected Character victim;

    public AnimationParameters anticipationTrigger;
    public float hitAreaRadius = 0.1f;
    public float anticipationDuration = 1.0f;
    public float latentDuration = 0.5f;
    /// <summary>
    /// The moment of the hit. For example, delay 0.3 plus anticipationDuration 1.0 puts the hit at
    /// 1.3 s.
    /// </summary>
    private float _attackDelay;
    public GameObject attackMarkerPrefab;
    StopEvent markerStopEvent;
    protected Cell targetCell;

    public override void Init()
    {
        base.Init();

        animator = actor.GetComponent<Animator>();
        movement = actor.GetComponent<CharacterMovement2>();
        combat = actor.GetComponent<CombatBehaviour>();

        // Requires a target at Init. victim stays null when the target has no Character.
        victim = target.GetComponent<Character>();
        _attackDelay = delay + anticipationDuration;
    }

    protected override bool OnPreDelay()
    {
        if (animator == null || target == null)
            return false;

        if (movement != null)
        {
            // targetCell is set in Perform before OnPreDelay runs, and this call depends on that
            // order.
            movement.Orient(targetCell.ToWorld());
        }

        animator.Set(anticipationTrigger);

        if (attackMarkerPrefab != null)
        {
            markerStopEvent = new StopEvent();
            // The marker is kept so that DeInit can stop it if the skill ends early.
            Targeting.TargetCell(targetCell, attackMarkerPrefab, anticipationDuration, latentDuration, markerStopEvent);
        }

        return base.OnPreDelay();
    }

    protected override bool OnPostDelay()
    {
        if (actor == null || target == null)
            return false;

        // The hit lands only if the target is still within hitAreaRadius of the centre of the cell
        // captured at the start. Leaving that cell avoids the damage.
        if ((targetCell.ToWorld() - target.transform.position).magnitude < hitAreaRadius && victim != null)
        {
            DamageVictim(victim, GetDamage());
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

        if (movement == null)
            yield break;

        // Locks the cell at the start of the attack, so the marker and the hit check both use this
        // cell and not the target's later position.
        targetCell = Dungeon.active.grid.WorldToCell(target.transform.position);
        yield return movement.StartCoroutine(movement.OrientCoroutine(targetCell.ToWorld()));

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

        float delay = 0;
        while (effectEnumerator.Current != null)
        {
            float newDelay = effectEnumerator.Current.delay;
            if (newDelay > anticipationDuration)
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
        if (delay <= anticipationDuration)
        {
            yield return new WaitForSeconds(anticipationDuration - delay);
            delay = anticipationDuration;
            animator.Set(animationTrigger);
        }

        while (effectEnumerator.Current != null)
        {
            float newDelay = effectEnumerator.Current.delay;
            // Effects timed between the end of anticipation and _attackDelay are spawned here.
            if (newDelay > _attackDelay)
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
        if (delay < _attackDelay)
        {
			yield return new WaitForSeconds(_attackDelay - delay);
            delay = _attackDelay;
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
            float newDelay = effectEnumerator.Current.delay;
            if (newDelay > duration)
                break;

            yield return new WaitForSeconds(newDelay - delay);
            delay = newDelay;

            activeEffects.Add(CreateEffect(effectEnumerator.Current, null));

            // Prevent from throwing exception
            if (!effectEnumerator.MoveNext())
                break;
        }

        // Anticipation extends the total length. For example, duration 1.5 plus anticipation 1.0
        // waits until 2.5 s.
        var adjDuration = duration + anticipationDuration;

        // Should not happen but just in case to guarantee max delay is applied
        if (delay < adjDuration)
            yield return new WaitForSeconds(adjDuration - delay);

        // Orient character to target again
        // Just in case it changed position while performing the attack
        if (target != null)
            yield return movement.StartCoroutine(movement.OrientCoroutine(target.transform.position));
    }

    public override void DeInit()
    {
        base.DeInit();

        // A marker exists only when a prefab was set and OnPreDelay ran. Stopping it removes the
        // marker when the skill ends.
        if (markerStopEvent == null)
            return;
        
        markerStopEvent.Stop();
        markerStopEvent = null;
    }
}
