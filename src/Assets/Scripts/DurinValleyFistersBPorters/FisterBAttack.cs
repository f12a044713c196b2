/*
 * Sweeps a straight strip in front of the actor. The strip runs maxRange along the actor's forward
 * direction and extends hitWidth to either side. Every other character inside it is damaged, and
 * breakables on the room's floor cells inside it are broken. Perform turns the actor to the target
 * and calls OnPreDelay. It then fires timed effects up to the skill delay and calls OnPostDelay to
 * deal the hit. Finally it fires the remaining timed effects and waits out the skill duration.
 * GetModifiers adds a stun to the base skill's modifiers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Extensions;

public class FisterBAttack : Skill
{
    public float stunDuration = 1.5f;
    public float hitWidth = 2f;
    protected Character character;
    protected CharacterMovement2 movement;
    protected Animator animator;
    protected Character victim;

    public override void Init()
    {
        base.Init();
        character = actor.GetComponent<Character>();
        animator = actor.GetComponent<Animator>();
        movement = actor.GetComponent<CharacterMovement2>();
        // The victim is resolved once, from the target known at Init. OnPostDelay refuses to run
        // without it, even though the hit reaches everyone in the strip.
        if (target != null) {
            victim = target.GetComponent<Character>();
        }
        // Overrides any configured cooldown with 5 seconds.
        cooldown = 5f;
    }

    protected override bool OnPreDelay()
    {
        
        
        if (animator == null || character == null) {
            return false;
        }

        animator.Set(animationTrigger);
        return base.OnPreDelay();
    }

    protected override bool OnPostDelay()
    {
        if (actor == null || victim == null) {
            return false;
        }

        // The strip is the segment from the actor to maxRange ahead, tested on the XZ plane.
        Vector3 startPos = actor.transform.position;
        Vector3 endPos = actor.transform.position + actor.transform.forward * maxRange;

        foreach (Character target in Dungeon.active.Characters) {
            if (target == character) {
                continue;
            }
            Vector3 testPoint = target.transform.position;
            float sqDist = Utils.SqDistPointSegment(
                new Vector2(startPos.x, startPos.z),
                new Vector2(endPos.x, endPos.z),
                new Vector2(testPoint.x, testPoint.z));
            // The test compares squared distances. With the default hitWidth of 2 the limit is 4,
            // so anything within 2 units of the segment is hit.
            if (sqDist < hitWidth * hitWidth) {
                DamageVictim(target, GetDamage());
            }
        }
        // Breakables are tested by the centers of their cells, and only on floor cells of the room
        // the actor stands in.
        Cell startCell = Dungeon.active.grid.WorldToCell(startPos);
        if (startCell != null) {
            foreach(Cell c in startCell.room.floors) {
                    Vector3 testPoint = c.ToWorld();
                float sqDist = Utils.SqDistPointSegment(
                    new Vector2(startPos.x, startPos.z),
                    new Vector2(endPos.x, endPos.z),
                    new Vector2(testPoint.x, testPoint.z));
                if (sqDist < hitWidth * hitWidth) {
                    IBreakable breakable = c.GetOccupantOfType<IBreakable>();
                    if (breakable != null) {
                        breakable.Break(HitType.Explosion);
                    }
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
        if (target != null) {
            yield return movement.StartCoroutine(movement.OrientCoroutine(target.transform.position));
        }

        if (!OnPreDelay()) {
            Debug.LogWarning("Bailing out at OnPreDelay");
            yield break;
        }

        var eff = effects.FindAll(p => p.condition == EffectCondition.OnPreDelay);
        foreach (SkillsEffect currentEffect in eff) {
            activeEffects.Add(CreateEffect(currentEffect));
        }

        // Time-conditioned effects are sorted by their delay, which is measured from the
        // OnPreDelay call.
        var active = effects.FindAll(p => p.condition == EffectCondition.Time).OrderBy(p => p.delay);

        var currentAction = active.GetEnumerator();
        currentAction.MoveNext();


        // The local delay tracks elapsed seconds. this.delay is the skill's configured pre-delay.
        float delay = 0;
        float newDelay; 
        
       

        // Fires each timed effect whose delay is within the pre-delay, waiting only for the gap
        // since the last one.
        while (currentAction.Current != null) {
            newDelay = currentAction.Current.delay;
            if (newDelay > this.delay) { break; }
            yield return new WaitForSeconds(newDelay - delay);
            delay = newDelay;
            activeEffects.Add(CreateEffect(currentAction.Current));
            // Once no effects are left, the enumerator is replaced by a fresh one that has not
            // been advanced.
            if (!currentAction.MoveNext()) {
                currentAction = active.GetEnumerator();
                break;
            }
        }

        // Pads the wait so that OnPostDelay lands exactly at this.delay.
        if (delay < this.delay) {
            yield return new WaitForSeconds(this.delay - delay);
            delay = this.delay;
        }

        if (!OnPostDelay()) {
            Debug.LogWarning("Bailing out at OnPostDelay");
            yield break;
        }

        // Apply the functionality after effects here.

        while (currentAction.Current != null) {
            newDelay = currentAction.Current.delay;
            // After the hit, the remaining effects fire only if their delay is within the skill
            // duration.
            if (newDelay > duration) { break; }
            yield return new WaitForSeconds(newDelay - delay);
            delay = newDelay;
            activeEffects.Add(CreateEffect(currentAction.Current));
            if (!currentAction.MoveNext()) {
                break;
            }
        }

        // Waits out the rest of the duration so the skill occupies its full time.
        if (delay < this.duration) {
            yield return new WaitForSeconds(this.duration - delay);
        }
    }


    /// <summary>
    /// Supplies a stun of stunDuration to the base Skill's modifier list.
    /// </summary>
    protected override IEnumerable<Modifier> GetModifiers()
    {
        yield return new StunModifier(stunDuration, 1f);

    }
}
