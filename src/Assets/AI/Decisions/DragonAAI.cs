/*
 * Boss decision logic that opens with a single roar and then alternates among the bite, fire and
 * charge skills found on its CombatBehaviour. Awake caches the three skills, Start turns the
 * dragon from CenterCell toward its neighbor in direction, and PerformAction uses prevAttack so
 * the same attack is never chosen twice in a row. When the player stands in a neighboring cell,
 * bite, fire and charge are tried in turn, with coin flips on the first two. Otherwise only fire
 * and charge are considered. If nothing is chosen, a 0.1 second NoAction is returned, so this
 * decision never yields null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DragonAAI : DecisionBehaviour
{
    public float idleTime = 10f;
    public NeighborMask direction = NeighborMask.South;
    public List<DragonPillarBehaviour> pillars;
    public float pillarHitChance = 0.5f;
    public float speed = 3f;

    private Character character;
    private CombatBehaviour combat;
    private DragonFireAttack fireAttack;
    private DragonChargeAttack chargeAttack;
    private DragonBiteAttack closeAttack;
    private bool roar = false;
    private Cell _centerCell;
    public Cell CenterCell
    {
        get { return _centerCell; }
        set { _centerCell = value; }
    }

    private Skill prevAttack;

    private void Awake()
    {
        character = GetComponent<Character>();
        if (character == null) Debug.LogError("No character script attached!");
        combat = GetComponent<CombatBehaviour>();
        if (combat == null) Debug.LogError("No combat script attached!");
        foreach (var skill in combat.skills)
        {
            // The comparison is by exact type, so subclasses of these skills are not picked up,
            // and if several skills share a type the last one wins.
            if (skill.GetType() == typeof(DragonFireAttack))
            {
                fireAttack = skill as DragonFireAttack;
            }
            else if (skill.GetType() == typeof(DragonChargeAttack))
            {
                chargeAttack = skill as DragonChargeAttack;
            }
            else if (skill.GetType() == typeof(DragonBiteAttack))
            {
                closeAttack = skill as DragonBiteAttack;
            }
        }
        if (fireAttack == null) Debug.LogError("No DragonFire attack found!");
        if (chargeAttack == null) Debug.LogError("No Charge attack found!");
        if (closeAttack == null) Debug.LogError("No Close attack found!");
    }

    /// <summary>
    /// CenterCell must be assigned before Start runs, because the facing is computed from its
    /// neighbor in direction.
    /// </summary>
    private void Start()
    {
        // orient towards south direction.
        var south = _centerCell.GetNeighbor(direction);
        if (south == null) Debug.LogError("No cell in direction " + direction);
        transform.rotation = Quaternion.LookRotation(south.ToWorld() - _centerCell.ToWorld());
    }

    public override Action PerformAction()
    {
        // start with a roar
        if (!roar)
        {
            // Marking charge as the previous attack keeps it from being the first attack after the
            // roar.
            prevAttack = chargeAttack;
            roar = true;
            return new DragonRoar
            {
                delay = 0.8f,
                duration = 2.7f,
                shakeDuration = 2.2f,
                roarDelay = 0.4f,
                roarTrigger = AnimationParameters.OpenTrigger
            };
        }
        else
        {
            if (Dungeon.active.Player == null)
            {
                return new NoAction { duration = 0.1f };
            }
            var position = Dungeon.active.grid.WorldToCell(transform.position);
            var playerPosition = Dungeon.active.grid.WorldToCell(Dungeon.active.PlayerPosition);
            if (position.GetNeighbors().Contains(playerPosition))
            {
                // close range
                if (prevAttack != closeAttack && Random.Range(0f, 1f) < 0.5f && closeAttack.CanUse(0))
                {
                    // If bite wins its coin flip but the player is out of range, fire and charge
                    // are not tried, and the call ends with the 0.1 second NoAction.
                    if (closeAttack.InRange(transform.position, Dungeon.active.Player))
                    {
                        prevAttack = closeAttack;
                        return new DragonAttack{skill = closeAttack, target = Dungeon.active.Player, duration = closeAttack.duration};
                    }
                }
                else if (prevAttack != fireAttack && Random.Range(0f, 1f) < 0.5f && fireAttack.CanUse(0))
                {
                    prevAttack = fireAttack;
                    return new DragonAttack{skill = fireAttack, target = Dungeon.active.Player};

                }
                else if (prevAttack != chargeAttack && chargeAttack.CanUse(0))
                {
                    // Example: after a fire attack with the player adjacent, a failed bite roll
                    // skips fire because it was the previous attack, and falls to charge if
                    // CanUse(0) allows it.
                    prevAttack = chargeAttack;
                    return new DragonAttack{skill = chargeAttack};
                }
            }
            else
            {
                // random chance of fire attack
                if (prevAttack != fireAttack && Random.Range(0f, 1f) < 0.5f && fireAttack.CanUse(0))
                {
                    prevAttack = fireAttack;
                    return new DragonAttack{skill = fireAttack, target = Dungeon.active.Player};
                }
                else if (prevAttack != chargeAttack && chargeAttack.CanUse(0))
                {
                    prevAttack = chargeAttack;
                    return new DragonAttack{skill = chargeAttack};
                }
            }
        }
        return new NoAction {duration = 0.1f};
    }
}
