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
        if (friendly != null && combat.FindUsableSkill(Skill.Aggression.Friendly, Skill.Type.Default))
        {
            combat.SingleAttack(friendly, Skill.Aggression.Friendly, Skill.Type.Default);
            return new NoAction {duration = interval};
        }

        var cell = Dungeon.active.grid.WorldToCell(transform.position);
        var enemy = ChooseEnemy();
        if (enemy == null) return null;

        var choices = cell.room.floors.Where(c => c.Walkable);
        var cPts = choices.OrderByDescending(c => (c.ToWorld() - enemy.transform.position).sqrMagnitude).Take(5);
        var moveCell = cPts.TakeOneRandom();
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
        var f = Dungeon.active.GetFriendlies(character);
        var r = f.Where(f2 => Dungeon.active.InSameRoom(gameObject, f2.gameObject));
        if (r.IsNullOrEmpty()) return null;
        var r2 = r.Where(r1 =>
        {
            if (r1.GetInstanceID() == character.GetInstanceID()) return false;
            var t = r1.transform.Find(shieldGoName);
            if (t != null) return false;
            return true;
        });
        var r3 = r2.ElementAtOrDefault(0);
        if (r3 == null) return null;
        return r3.gameObject;
    }

    private Character ChooseEnemy()
    {
        var e = Dungeon.active.GetEnemies(character);
        var r = e.Where(e2 => Dungeon.active.InSameRoom(gameObject, e2.gameObject));
        if (r.IsNullOrEmpty()) return null;
        var pos = transform.position;
        return r.MinBy(e2 => (pos - e2.transform.position).sqrMagnitude);
    }
}
