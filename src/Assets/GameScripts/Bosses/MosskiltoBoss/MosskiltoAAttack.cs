/*
 * Runs a single-target attack through a random active member of the actor's swarm. Before the
 * delay, that creature dashes toward the target and plays the attack animation. After the delay,
 * the hit is judged from the actor's own position rather than the creature's. When no swarm member
 * is active, the pre-delay step returns false.
 */
using UnityEngine;
using PathologicalGames;
using Extensions;

public class MosskiltoAAttack : SingleTargetAttack
{
    private GameObject creature;
    protected MosskiltoABehaviour mosskiltoA;

    public override void Init()
    {
        base.Init();
        mosskiltoA = actor.GetComponent<MosskiltoABehaviour>();
        if (mosskiltoA == null)
        {
            Debug.LogError("No mosskiltA behaviour found!");
        }
    }

    protected override bool OnPreDelay()
    {
        creature = mosskiltoA.swarm.FindAll(c => c.activeSelf).TakeOneRandom();
        if (creature == null)
        {
            return false;
        }

        // The dash only happens when the curve has keys. Its distance is fixed from the positions
        // at this moment.
        if (positionCurve.length > 0)
        {
            var vector = target.transform.position - creature.transform.position;
            var distance = vector.magnitude;
            character.StartCoroutine(Utils.TranslateGameObjectForward(creature,
                distance, duration, positionCurve));
        }

        var anim = creature.GetComponent<Animator>();

        if (anim != null)
        {
            anim.Set(animationTrigger);
        }

        return true;
    }

    protected override bool OnPostDelay()
    {
        if (actor == null)
        {
            return false;
        }

        if (victim != null)
        {
            // The hit circle is centred one unit ahead of the actor. For example, an actor at the
            // origin facing +z with radius 0.5 gives a circle of radius 0.5 centred at (0,0,1).
            var hitPosition = actor.transform.position + actor.transform.forward;

            var circle = new Circle(hitPosition, hitAreaRadius);

            if (Utils.IntersectsCircleRect(circle, victim.HitBoxWorld))
            {
                DamageVictim(victim, GetDamage());
            }
        }

        return true;
    }

}
