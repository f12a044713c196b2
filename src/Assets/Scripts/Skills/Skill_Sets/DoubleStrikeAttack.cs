using System.Collections;
using System.Linq;
using MoreLinq;
using UnityEngine;

/// <summary>
/// Critical attack that, once its pre-delay step succeeds, schedules a second hit secondAttackDelay
/// seconds later.
/// </summary>
public class DoubleStrikeAttack : CriticalAttack
{
    public float secondAttackDelay;
    protected CombatBehaviour combat;

    public override void Init()
    {
        base.Init();

        combat = actor.GetComponent<CombatBehaviour>();

        // A target that is already set wins, and the fallbacks below run only when there is none.
        if (target != null)
            return;

        // If the user didn't set a target, just target someting

        var actorPos = actor.transform.position;


        // 1. If there are up enemies, pick the nearest enemy

        var enemies = Dungeon.active.GetEnemies(character);
        if (enemies.Any())
        {
            // Squared distance orders the enemies the same way as true distance and avoids a
            // square root.
            var nearest = enemies.MinBy(e => (actorPos - e.transform.position).sqrMagnitude);
            if (nearest != null)
            {
                target = nearest.gameObject;
                return;
            }
        }


        // 2. Otherwise, pick the nearest breakable

        var cell = Dungeon.active.grid.WorldToCell(actorPos);
        if (cell == null)
            return;

        // This is probably the stupidest way to implement this shit, but it avoids
        // modifying the Grid code, at the cost of creating a small cell enumeration

        foreach (var neighbor in cell.GetNeighbors())
        {
            var breakable = neighbor.GetOccupantOfType<BreakableBehaviour>();
            if (breakable == null)
                continue;

            target = breakable.gameObject;
            break;
        }
    }

    protected override bool OnPreDelay()
    {
        if (!base.OnPreDelay())
            return false;

        // The second hit runs as a coroutine on the actor's CombatBehaviour, so its lifetime
        // follows that component rather than this skill.
        combat.StartCoroutine(SecondAttack());
        return true;
    }

    IEnumerator SecondAttack()
    {
        yield return new WaitForSeconds(secondAttackDelay);

        // The actor can be destroyed during the wait, and Unity's overloaded null check catches
        // that.
        if (actor == null)
            yield break;

        // The second hit lands one unit ahead of the actor's current facing rather than on the
        // chosen target. It can strike every enemy that overlaps the circle.
        var hitPosition = actor.transform.position + actor.transform.forward;

        foreach (var target in Dungeon.active.GetEnemies(character))
        {
            if (Utils.IntersectsCircleRect(new Circle(hitPosition, hitAreaRadius), target.HitBoxWorld))
                DamageVictim(target, GetDamage());
        }

        var hitCell = Dungeon.active.grid.WorldToCell(hitPosition);
        if (hitCell != null)
        {
            var breakable = hitCell.GetOccupantOfType<IBreakable>();
            if (breakable != null)
                breakable.Break(HitType.Normal);
        }
    }
}
