/*
 * Performs a melee combo that is randomly either a normal combo or a stun combo. Each combo is a
 * list of hit times. OnPreDelay rolls the choice, faces and dashes toward the target, and starts a
 * coroutine on the CombatBehaviour that lands each hit at its scheduled time. All damage comes
 * from that coroutine, so OnPostDelay does nothing. In the stun combo, the last hit also stuns the
 * victim if the victim is still in reach.
 */
using System;
using System.Collections;
using System.Linq;
using Extensions;
using UnityEngine;

public class FisterAAttack : SingleTargetAttack
{
    protected CombatBehaviour combat;
    public AnimationParameters stunAttackTrigger;
    public float normalAttackDuration = 1.5f;
    public float stunAttackDuration = 3f;
    public float[] normalAttackHits;
    public float[] stunAttackHits;
    public float stunChance = 0.5f;
    public float stunDuration = 2f;

    public override void Init()
    {
        base.Init();
        if (actor != null) {
            combat = actor.GetComponent<CombatBehaviour>();
        }
    }

    /// <summary>
    /// Does not call the base OnPreDelay. It requires combat, animator and character to be present.
    /// </summary>
    protected override bool OnPreDelay()
    {
        if (combat == null || animator == null || character == null) {
            return false;
        }

        if (movement != null && target != null) {
            movement.Orient(target.transform.position);
        }

        // The dash covers the distance to the target plus distanceOffset. It uses the duration
        // value from before the reassignment below.
        if (movement != null && positionCurve.length > 0) {
            float distance = (target.transform.position - actor.transform.position).magnitude;
            movement.TranslateForward(distance + distanceOffset, duration, positionCurve);
        }
        // The roll is in [0, 1], so the default stunChance of 0.5 picks the stun combo about half
        // the time.
        float doStun = UnityEngine.Random.Range(0f, 1f);
        if (doStun < stunChance) {
            
            // The coroutine runs on the CombatBehaviour component. Its hit times count from this
            // moment, not from the end of the skill delay.
            combat.StartCoroutine(FisterAttack(stunAttackHits, true));
            animator.Set(stunAttackTrigger);
            duration = stunAttackDuration;

        }
        else {
            combat.StartCoroutine(FisterAttack(normalAttackHits));
            animator.Set(animationTrigger);
            duration = normalAttackDuration;
        }




        return true;
    }

    /// <summary>
    /// Returns true without doing anything, because the hits are dealt by FisterAttack.
    /// </summary>
    protected override bool OnPostDelay()
    {
        return true;
    }

    /// <summary>
    /// Sorts the hit times ascending and waits only for the gap between hits. For example, hits
    /// {0.8, 0.3} wait 0.3 s and then 0.5 s. An empty array ends at once.
    /// </summary>
    IEnumerator FisterAttack(float[] attacks, bool lastHitStuns = false)
    {
        if (!attacks.Any()) { yield break; }
        
        var fisterAttacks = attacks.OrderBy((f) => f);
        var fisterAttacksEnumerator = fisterAttacks.GetEnumerator();
        fisterAttacksEnumerator.MoveNext();
        float hitDelay = 0f;
        
        while(true) {
            float newDelay = fisterAttacksEnumerator.Current;
            yield return new WaitForSeconds(newDelay - hitDelay);
            hitDelay = newDelay;
            // The hit circle is centered one unit in front of the actor, because forward is a unit
            // vector.
            Vector3 hitPosition = actor.transform.position + actor.transform.forward;
            // If the victim overlaps the circle, only the victim is damaged. Otherwise every other
            // character in the circle is damaged. With no victim, no hit deals damage.
            if (victim != null) {
                if (Utils.IntersectsCircleRect(new Circle(hitPosition, hitAreaRadius), victim.HitBoxWorld)) {

                   Damage damage = GetDamage();

                    DamageVictim(victim, damage);
                }
                else {
                    foreach (Character victim in Dungeon.active.Characters) {
                        if (character == victim) {
                            continue;
                        }
                        if (Utils.IntersectsCircleRect(new Circle(hitPosition, hitAreaRadius), victim.HitBoxWorld)) {

                            Damage damage = GetDamage();

                            DamageVictim(victim, damage);

                        }
                    }
                   
                }
            }

           
            // After the final hit, the stun combo stuns the victim for stunDuration only if the
            // victim still overlaps the same circle.
            if (!fisterAttacksEnumerator.MoveNext()) {
                if (lastHitStuns && victim != null) {
                    if (Utils.IntersectsCircleRect(new Circle(hitPosition, hitAreaRadius), victim.HitBoxWorld)) {
                        victim.ApplyModifier(new StunModifier(stunDuration, 1f));
                    }
                }
                break; }

        }
        


    }
}
