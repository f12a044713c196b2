/*
 * A flame-breath attack that damages characters along a line in front of the boss for
 * attackDuration seconds. Init parents a helper object to the damage joint, so the segment from
 * joint to helper follows the joint. OnPostDelay starts FlameBreath on the combat component, which
 * tests every other character against that segment each frame. damagedCharacters serves as a
 * per-character cooldown, so a target is hit at most once per damageInterval.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;
using Extensions;

public class HotdogAAttack : SingleTargetAttack
{
    private CombatBehaviour combat;
    public string effectTransform;
    public string damageTransform;
    public float damageInterval = 0.5f;
    public float attackDuration = 0.71456f;
    private GameObject flameHelper;
    private Transform damageJoint;
    private List<Character> damagedCharacters;

    public override void Init()
    {
        base.Init();
        combat = actor.GetComponent<CombatBehaviour>();
        if (combat == null)
        {
            Debug.LogError("No combat component attached!");
        }

        damageJoint = actor.transform.Find(damageTransform);
        if (damageJoint == null)
        {
            damageJoint = actor.transform;
        }

        flameHelper = new GameObject("FlameHelper");
        // The helper sits maxRange + 0.5 ahead of the actor's position along its forward axis, set
        // before parenting.
        flameHelper.transform.position = actor.transform.position + actor.transform.forward*(maxRange + .5f);
        flameHelper.transform.parent = damageJoint;

        damagedCharacters = new List<Character>();
    }

    public override void DeInit()
    {
        if (flameHelper != null)
        {
            Destroy(flameHelper);   
        }

        damagedCharacters.Clear();
        // Nulling the list signals the running coroutines: FlameBreath stops and DamageCharacter
        // skips its add or removal.
        damagedCharacters = null;
    }

    protected override bool OnPreDelay()
    {
        if (animator != null)
        {
            animator.Set(animationTrigger);
        }

        return true;
    }

    protected override bool OnPostDelay()
    {
        combat.StartCoroutine(FlameBreath(attackDuration));

        return true;
    }

    private IEnumerator FlameBreath(float duration)
    {
        var elapsed = 0f;
        while (elapsed < duration && damagedCharacters != null)
        {
            foreach (var enemy in Dungeon.active.Characters)
            {
                if (enemy == character || damagedCharacters.Contains(enemy))
                {
                    continue;
                }

                var A = damageJoint.position;
                var B = flameHelper.transform.position;
                var P = enemy.transform.position;

                B.y = 0;
                // Only the XZ plane counts; the squared point-to-segment distance is compared with
                // the squared hitAreaRadius.
                var dist = Utils.SqDistPointSegment(new Vector2(A.x, A.z), new Vector2(B.x, B.z), new Vector2(P.x, P.z));

                if (dist < hitAreaRadius*hitAreaRadius)
                {
                    combat.StartCoroutine(DamageCharacter(enemy, damageInterval));
                }
            }

            yield return null;
            elapsed += Time.deltaTime;
        }
    }

    protected override void InitEffect(SkillEffect effect, GameObject target = null)
    {
        base.InitEffect(effect, target);

        var flameEffect = effect as FlameBreathEffect;

        if (flameEffect != null)
        {
            flameEffect.effectTransform = effectTransform;
        }
    }

    private IEnumerator DamageCharacter(Character ch, float removeDelay)
    {
        if (damagedCharacters == null)
        {
            yield break;
        }

        damagedCharacters.Add(ch);
        DamageVictim(ch, GetDamage());
        // With damageInterval 0.5 and attackDuration 0.71456, a character staying in the flame is
        // hit at the start and again once the cooldown lifts, two hits in all.
        yield return new WaitForSeconds(removeDelay);
        if (damagedCharacters != null && ch != null)
        {
            damagedCharacters.Remove(ch);
        }
    }
}
