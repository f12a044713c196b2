/*
 * Performs a ground slam aimed at the cell the target stands on when the skill starts. Perform
 * locks that cell, turns to it and calls OnPreDelay. It then waits anticipationDuration and checks
 * whether the target is still on that cell; that result, stored in hit, decides how OnPostDelay
 * deals damage. On a hit only the victim is damaged. On a miss a ground effect and rumble play,
 * and every other character in a small circle ahead is damaged. Timed effects are spread across
 * three phases, ending at anticipationDuration, at _attackDelay and at duration plus
 * anticipationDuration. At the end the actor turns to the target again.
 */
using System.Collections;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using Extensions;

public class FisterCAttack : Skill
{
    protected CharacterMovement2 movement;
    protected CombatBehaviour combat;
    protected Character character;
    protected Animator animator;
    protected Character victim;
    public AnimationParameters hitTrigger;
    private float _attackDelay;
    public GameObject hitGroundEffectPrefab;

    public float hitAreaRadius = 0.1f;
    public float anticipationDuration = 1f;

    //internal
    private Cell targetCell;
    /// <summary>
    /// Starts true but is always reassigned in Perform before OnPostDelay reads it.
    /// </summary>
    private bool hit = true;

    public override void Init()
    {
        base.Init();
        animator = actor.GetComponent<Animator>();
        movement = actor.GetComponent<CharacterMovement2>();
        combat = actor.GetComponent<CombatBehaviour>();
        character = actor.GetComponent<Character>();
        // The victim is resolved once at Init, from the target at that time.
        victim = target.GetComponent<Character>();
        // The strike lands this long after OnPreDelay. For example, a delay of 0.5 and the default
        // anticipation of 1 give 1.5 s.
        _attackDelay = delay + anticipationDuration;


    }

    protected override bool OnPreDelay()
    {
        if (animator == null || target == null) {
            return false;
        }

        if (movement != null) {
            // Relies on Perform having set targetCell before calling OnPreDelay.
            movement.Orient(targetCell.ToWorld());
        }

        animator.Set(animationTrigger);
        return base.OnPreDelay();
    }

    protected override bool OnPostDelay()
    {
        if (actor == null) {
            return false;
        }
        if (hit) {
            if (victim != null) {
                DamageVictim(victim, GetDamage());
            }
        }
        else {
            if (hitGroundEffectPrefab != null) {
                Instantiate(hitGroundEffectPrefab, actor.transform.position, actor.transform.rotation);
            }
            MasterAudio.PlaySound3DAtVector3(AudioParameters.MiniRumbleA, actor.transform.position);
            // On a miss, the circle is centered one unit ahead of the actor, and any other
            // character overlapping it is damaged.
            Vector3 hitPosition = actor.transform.position + actor.transform.forward;
            foreach (Character victim in Dungeon.active.Characters) {
                if (character == victim) {
                    continue;
                }
                if (Utils.IntersectsCircleRect(new Circle(hitPosition, hitAreaRadius), victim.HitBoxWorld)) {

                    DamageVictim(victim, GetDamage());
                }
            }
        }
        return true;
    }

    public override IEnumerator Perform()
    {
        if (actor == null) {
            Debug.LogError("Actor is null, cannot proceed.");
            yield break;
        }

        if (movement == null) {
            yield break;
        }

        // The aim is locked to this cell for the whole attack, even if the target moves.
        targetCell = Dungeon.active.grid.WorldToCell(target.transform.position);
        yield return movement.StartCoroutine(movement.OrientCoroutine(targetCell.ToWorld()));

        if (!OnPreDelay()) {
            Debug.LogWarning("Bailing out at OnPreDelay");
            yield break;
        }

        var eff = effects.FindAll(p => p.condition == EffectCondition.OnPreDelay);
        foreach (SkillsEffect currentEffect in eff) {
            activeEffects.Add(CreateEffect(currentEffect));
        }

        var active = effects.FindAll(p => p.condition == EffectCondition.Time).OrderBy(p => p.delay);

        var currentAction = active.GetEnumerator();
        currentAction.MoveNext();


        float delay = 0;
        float newDelay;
        while (currentAction.Current != null) {
            newDelay = currentAction.Current.delay;
            if (newDelay > anticipationDuration) { break; }
            yield return new WaitForSeconds(newDelay - delay);
            delay = newDelay;
            activeEffects.Add(CreateEffect(currentAction.Current));
            if (!currentAction.MoveNext()) {
                currentAction = active.GetEnumerator();
                break;
            }
        }

        // The loop above never lets delay exceed anticipationDuration, so this block always runs
        // and hit is always decided.
        if (delay <= anticipationDuration) {
            yield return new WaitForSeconds(anticipationDuration - delay);
            delay = anticipationDuration;
            if (target == null) { hit = false; }
            else {
                // The target counts as hit only if it is within hitAreaRadius of the locked cell's
                // center, measured in 3D. With the default 0.1, it must barely have moved.
                hit = (targetCell.ToWorld() - target.transform.position).magnitude < hitAreaRadius;
            }
            if (hit) {
                animator.Set(hitTrigger);
            }
        }

        while (currentAction.Current != null) {
            newDelay = currentAction.Current.delay;
            // The second phase fires effects up to _attackDelay, when the strike lands.
            if (newDelay > _attackDelay) { break; }
            yield return new WaitForSeconds(newDelay - delay);
            delay = newDelay;
            activeEffects.Add(CreateEffect(currentAction.Current));
            if (!currentAction.MoveNext()) {
                currentAction = active.GetEnumerator();
                break;
            }
        }

        if (delay < _attackDelay) {
            yield return new WaitForSeconds(_attackDelay - delay);
            delay = _attackDelay;
        }

        if (!OnPostDelay()) {
            Debug.LogWarning("Bailing out at OnPostDelay");
            yield break;
        }

        // Apply the functionality after effects here.

        while (currentAction.Current != null) {
            newDelay = currentAction.Current.delay;
            // Effects after the strike are bounded by duration shifted by the anticipation time.
            if (newDelay > duration + anticipationDuration) { break; }
            yield return new WaitForSeconds(newDelay - delay);
            delay = newDelay;
            activeEffects.Add(CreateEffect(currentAction.Current));
            if (!currentAction.MoveNext()) {
                break;
            }
        }
        float adjDuration = duration + anticipationDuration;
        
        if(delay < adjDuration) {
            yield return new WaitForSeconds(adjDuration - delay);
        }

        // After the slam, the actor turns back toward wherever the target now is.
        if(target != null) {
            yield return movement.StartCoroutine(movement.OrientCoroutine(target.transform.position));
        }
    }
    /// <summary>
    /// Resets hitTrigger so the hit animation flag does not carry over into the next use.
    /// </summary>
    public override void DeInit()
    {
        base.DeInit();
        if (animator != null) {
            animator.Set(hitTrigger, false);
        }
    }
}
