/*
 * Support behavior with two modes. When not already attacking, it uses a friendly default skill on
 * an ally in the same room that has no child object named shieldGoName. Otherwise it retreats from
 * the nearest enemy in the same room. The retreat picks at random among the five walkable floor
 * cells of the current room that are farthest from that enemy. Each call returns a NoAction
 * lasting interval seconds, a MoveAction using the configured waits, or null when no enemy shares
 * the room.
 */
using System.Linq;
using MoreLinq;
using UnityEngine;
using Extensions;

public class BuggerflyBAI : DecisionBehaviour
{
    private Character character;
    private CombatBehaviour combat;
    public string shieldGoName;
    public float interval = 0.25f;
    public float waitForStart = 0.1f;
    public float waitForStop = 5f;

    private void Awake()
    {
        character = GetComponent<Character>();
        if (character == null) Debug.LogError("No character script attached!");
        combat = GetComponent<CombatBehaviour>();
        if (combat == null) Debug.LogError("No combat script attached!");
    }

    public override Action PerformAction()
    {
        if (combat.IsAttacking)
        {
            return new NoAction {duration = interval};
        }

        // Find friendlies without shields
        var friendly = ChooseFriendly();
        // The skill fires only when an unshielded ally and a usable friendly default skill both
        // exist; otherwise control falls through to the retreat.
        if (friendly != null && combat.FindUsableSkill(Skill.Aggression.Friendly, Skill.Type.Default))
        {
            combat.SingleAttack(friendly, Skill.Aggression.Friendly, Skill.Type.Default);
            return new NoAction {duration = interval};
        }

        var cell = Dungeon.active.grid.WorldToCell(transform.position);
        var enemy = ChooseEnemy();
        if (enemy == null) return null;

        var choices = cell.room.floors.Where(c => c.Walkable);
        var farthestCells = choices.OrderByDescending(c => (c.ToWorld() - enemy.transform.position).sqrMagnitude).Take(5);
        var moveCell = farthestCells.TakeOneRandom();
        // If the random pick is the cell the buggerfly already occupies, a NoAction is returned
        // instead of a move to its own cell.
        if (moveCell == cell)
        {
            // Stay put.
            return new NoAction {duration = interval};
        }

        if (moveCell == null) return null;
        var action = new MoveAction();
        action.to = moveCell;
        action.waitForStart = waitForStart;
        action.waitForStop = waitForStop;
        return action;
    }

    private GameObject ChooseFriendly()
    {
        var friendlies = Dungeon.active.GetFriendlies(character);
        var inRoom = friendlies.Where(friendly => Dungeon.active.InSameRoom(gameObject, friendly.gameObject));
        if (inRoom.IsNullOrEmpty()) return null;
        var unshielded = inRoom.Where(friendly =>
        {
            if (friendly.GetInstanceID() == character.GetInstanceID()) return false;
            var shield = friendly.transform.Find(shieldGoName);
            if (shield != null) return false;
            return true;
        });
        // ElementAtOrDefault(0) yields the first qualifying ally, or null when none qualifies.
        var first = unshielded.ElementAtOrDefault(0);
        if (first == null) return null;
        return first.gameObject;
    }

    private Character ChooseEnemy()
    {
        var enemies = Dungeon.active.GetEnemies(character);
        var inRoom = enemies.Where(enemy => Dungeon.active.InSameRoom(gameObject, enemy.gameObject));
        if (inRoom.IsNullOrEmpty()) return null;
        var pos = transform.position;
        // Picks the nearest enemy by squared distance, which sorts the same as true distance.
        return inRoom.MinBy(enemy => (pos - enemy.transform.position).sqrMagnitude);
    }
}
