/*
 * A ranged boss attack that lobs one projectile toward a target. Perform drives the timeline: it
 * starts a facing coroutine and fires OnPreDelay effects. It then creates time-triggered effects
 * in delay order across three windows, triggering the attack animation at anticipationDuration and
 * calling OnPostDelay to throw before the last window. InRange treats any target in the actor's
 * room as reachable, whatever the distance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MoreLinq;
using Extensions;

public class ForgCAttack : RangeAttack
{
    public AnimationParameters attackTrigger;
	private float _attackDelay;
    /// <summary>
    /// Seconds until the attack animation is triggered; also how long the actor keeps turning
    /// toward the target, and it is added to duration for the total wait.
    /// </summary>
    public float anticipationDuration = 1f;

    protected override bool OnPostDelay()
    {
        if (target == null)
        {
            return false;
        }

        if (simpleProjectilePrefab == null)
        {
            return false;
        }

        // The projectile spawns at the spawn joint with the actor's facing; a prefab without
        // SimpleProjectile is destroyed at once and the attack reports failure.
        var projectile = Instantiate (simpleProjectilePrefab, spawnJoint.position, actor.transform.rotation);
        var sProjectile = projectile.GetComponent<SimpleProjectile>();

        if (sProjectile == null)
        {
            Destroy(projectile);
            return false;
        }

        sProjectile.transform.localPosition += spawnJointOffset;


        var targetCell = Dungeon.active.grid.WorldToCell(target.transform.position);
        Vector3 targetPosition;
        var actorCell = Dungeon.active.grid.WorldToCell(actor.transform.position);

        // A target in another room is not aimed at directly. The projectile goes to whichever
        // floor or door cell of the actor's room is nearest the target's cell by squared world
        // distance.
        if (actorCell.room == targetCell.room)
        {
            targetPosition = targetCell.ToWorld();
        }
        else
        {
	        var closestDoor = actorCell.room.floors.Union(actorCell.room.doors).MinBy(c => (c.ToWorld() - targetCell.ToWorld()).sqrMagnitude);

            if (closestDoor == null)
            {
                targetPosition = target.transform.position;
            }
            else
            {
                targetPosition = closestDoor.ToWorld();
            }
        }

        var character = actor.GetComponent<Character> ();
        sProjectile.speed = speed;
        sProjectile.heightCurve = heightCurve;
        sProjectile.target = targetPosition;
        sProjectile.damage = GetDamage ();
        sProjectile.damageRange = projectileDamageRange;
        sProjectile.thrower = character;

        sProjectile.Throw();

        return true;
    }

    public override IEnumerator Perform()
    {
        if (actor == null)
        {
            Debug.LogError("Actor is null, cannot proceed.");
            yield break;
        }

        if (!OnPreDelay())
        {
            Debug.LogWarning("Bailing out at OnPreDelay");
            yield break;
        }

        if (movement != null)
        {
            movement.StartCoroutine(FaceTarget(target, anticipationDuration));
        }
        var eff = effects.FindAll(p => p.condition == EffectCondition.OnPreDelay);

        foreach (var e in eff)
        {
            activeEffects.Add(CreateEffect(e));
        }

        // Time-condition effects are sorted by delay and read through one shared enumerator across
        // the three loops below, so each effect is created in the first window whose limit its
        // delay does not exceed.
        var active = effects.FindAll(p => p.condition == EffectCondition.Time)
            .OrderBy(p => p.delay);

        var enumerator = active.GetEnumerator();

        enumerator.MoveNext();

        var delay = 0f;

        while (enumerator.Current != null)
        {
            var newDelay = enumerator.Current.delay;

            if (newDelay > anticipationDuration)
            {
                break;
            }

            // Delays count from the start of this phase, so each wait is the gap between
            // consecutive effects: delays 0.2 and 0.7 give waits of 0.2 and 0.5.
            yield return new WaitForSeconds (newDelay - delay);

            delay = newDelay;

            activeEffects.Add(CreateEffect(enumerator.Current));

            if (!enumerator.MoveNext())
            {
                // A fresh, unadvanced enumerator replaces the spent one, and the later loops test
                // Current for null to decide whether any effect remains.
                enumerator = active.GetEnumerator();
                break;
            }
        }

        if (delay <= anticipationDuration)
        {
            yield return new WaitForSeconds ((anticipationDuration - delay));
            delay = anticipationDuration;
            animator.Set(attackTrigger);
        }

        while (enumerator.Current != null)
        {
            var newDelay = enumerator.Current.delay;

            if (newDelay > _attackDelay)
            {
                break;
            }

            yield return new WaitForSeconds (newDelay - delay);

            delay = newDelay;

            activeEffects.Add(CreateEffect(enumerator.Current));

            if (!enumerator.MoveNext())
            {
                enumerator = active.GetEnumerator();
                break;
            }
        }

        if (delay < _attackDelay)
        {
            yield return new WaitForSeconds (_attackDelay - delay);
            delay = _attackDelay;
        }

        // A failed throw ends Perform without creating later effects or waiting out the duration.
        if (!OnPostDelay())
        {
            Debug.LogWarning("Bailing out at OnPostDelay");
            yield break;
        }

        while (enumerator.Current != null)
        {
            var newDelay = enumerator.Current.delay;

            if (newDelay > duration)
            {
                break;
            }

            yield return new WaitForSeconds (newDelay - delay);

            delay = newDelay;

            activeEffects.Add(CreateEffect(enumerator.Current));

            if (!enumerator.MoveNext())
            {
                break;
            }
        }

        // The total runs past duration by anticipationDuration: with anticipation 1, duration 2
        // and the last effect at 1.5, the final wait is 1.5 to reach 3.
        var adjDuration = duration + anticipationDuration;
        if (delay < adjDuration)
        {
            yield return new WaitForSeconds (adjDuration - delay);
        }
    }

    /// <summary>
    /// Turns the mover toward the target every frame for the given seconds, stopping early if the
    /// target is destroyed; it runs on the movement component.
    /// </summary>
    private IEnumerator FaceTarget(GameObject target, float duration)
    {
        var elapsed = 0f;
        while (!(elapsed >= duration || target == null))
        {
            movement.Orient(target.transform.position);
            yield return null;
            elapsed += Time.deltaTime;
        }
    }

    public override bool InRange(Vector3 position, Character target)
    {
        if (target == null)
        {
            return false;
        }

        return InRange(position, target.transform.position);
    }

    public override bool InRange(Vector3 position, GameObject target)
    {
        if (target == null)
        {
            return false;
        }

        return InRange(position, target.transform.position);
    }

    private bool InRange(Vector3 position, Vector3 target)
    {
        var cActor = Dungeon.active.grid.WorldToCell(position);

        var cTarget = Dungeon.active.grid.WorldToCell(target);

        return cActor.room == cTarget.room;
    }
}
