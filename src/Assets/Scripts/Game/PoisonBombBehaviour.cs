/*
 * Makes a thrown poison bomb that damages characters and breaks breakables within range of its
 * landing cell, then leaves interval-damage skills on nearby cells. Awake subscribes to the
 * use-with and state-restored events, and restoring state supplies the damage dice. Using the bomb
 * on an enabled, walkable cell places it in the world, aligns it to the cell, marks it deleted and
 * starts Explode. Explode hides the bomb, spawns its effects and applies damage. It then hands up
 * to five cells to the dungeon's CellSkill and finally removes the bomb and deactivates it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Extensions;
using System.Linq;

public class PoisonBombBehaviour : MonoBehaviour {
    [SerializeField]
    private int range;
    private InteractiveObject obj;
    private Dice dice;
    [SerializeField]
    private float predelay = 1f;
    [SerializeField]
    private GameObject spawnEffect;
    [SerializeField]
    private List<GameObject> effects = new List<GameObject>();
    [SerializeField]
    private Vector3 worldOrientation = Vector3.zero;
    [SerializeField]
    private Vector3 worldOffset = Vector3.zero;
    [SerializeField]
    private float worldScale = 0.5f;
    [SerializeField]
    private Skill cellDamageSkill;
    [SerializeField]
    private float poisonDuration = 10f;
    
    private ICollection<Cell> hitCells;

    #region Unity Callbacks
    private void Awake () {
        obj = GetComponent<InteractiveObject>();
        if(obj == null) {
            Debug.LogError("InteractiveObject not found!");
        }
        obj.OnUseWith += OnUsewithListener;
        obj.OnStateRestored += OnStateRestoredListener;
    }

    private void OnDestroy () {
        if(obj != null) {
            obj.OnStateRestored -= OnStateRestoredListener;
            obj.OnUseWith -= OnUsewithListener;
        }
    }

    private void OnEnable () {
        // A bomb that was already consumed deactivates itself as soon as it is enabled.
        if(obj != null && obj.deleted) {
            gameObject.SetActive(false);
        }
    }
    #endregion

    private void OnStateRestoredListener (DataStore2.IItemData idata) {
        Query query = Query.Create(idata);
        // Explode rolls this dice and CellSkill copies it, so item state must be restored before
        // the bomb explodes.
        dice = Dice.Parse(Configurations.FindValue<string>(
            query.Get("base")), 0);        
    }

    private bool OnUsewithListener(InteractiveObject obj, GameObject user, Target target) {
        Vector3 position = target.asPosition();
        Cell cell = Dungeon.active.grid.WorldToCell(position);
        if(cell == null || !cell.Enabled || !cell.Walkable) {
            return false;
        }
        if(obj.AddToWorld(position, false)) {
            // The visual is placed at the cell centre plus worldOffset, with its rotation and
            // uniform scale set in the inspector.
            transform.position = cell.ToWorld() + worldOffset;
            transform.rotation = Quaternion.Euler(worldOrientation);
            transform.localScale = new Vector3(worldScale, worldScale, worldScale);
            
            obj.deleted = true;
            StartCoroutine(Explode());
            return true;
        }

        return false;
    }

	private IEnumerator Explode () {
        foreach(Renderer r in GetComponentsInChildren<Renderer>()) {
            r.enabled = false;
        }

        if(spawnEffect != null) {
            Vector3 p = transform.position;
            // The spawn effect sits at ground level and is parented to the bomb.
            p.y = 0f;
            GameObject effect = Instantiate(spawnEffect, p, Quaternion.identity);
            effect.transform.parent = transform;
        }

        if(predelay > 0f) {
            yield return new WaitForSeconds(predelay);
        }

        foreach(GameObject go in effects) {
            Instantiate(go, transform.position, go.transform.rotation);
        }

        foreach(Character ch in Dungeon.active.Characters) {
            Cell cell = Dungeon.active.grid.WorldToCell(ch.transform.position);
            // Range is the larger of the column and row distances. With range 1, a character one
            // column and one row away is hit, but one two columns away is not.
            int dcol = Mathf.Abs(cell.Col - obj.Owner.Col);
            int drow = Mathf.Abs(cell.Row - obj.Owner.Row);
            if(Mathf.Max(dcol, drow) <= range) {
                ch.TakeDamage(new Damage(dice.Roll(), DamageType.Fire));
            }
        }

        if(obj.Owner != null) {
            // Only floors in the bomb's own room are checked for breakables, using the same square
            // range.
            foreach(Cell c in obj.Owner.room.floors) {
                IBreakable breakable = c.GetOccupantOfType<IBreakable>();
                if(breakable == null) continue;
                int dcol = Mathf.Abs(c.Col - obj.Owner.Col);
                int drow = Mathf.Abs(c.Row - obj.Owner.Row);
                if(Mathf.Max(dcol, drow) <= range) {
                    breakable.Break(HitType.Explosion);
                }
            }
        }

        CellSkill cellSkill = Dungeon.active.GetComponent<CellSkill>();
        if(cellSkill == null) {
            Debug.LogError("No CellSkill attached to Dungeon!");
        }

        // Up to four random walkable neighbours in the same room get the poison skill, and the
        // bomb's own cell gets it next.
        IEnumerable<Cell> cells = 
            (from c in obj.Owner.GetNeighbors()
            where c.Walkable && c.room == obj.Owner.room
            select c).TakeRandom(4);
        foreach(Cell c in cells) {
            CellSkill(c, cellSkill);
        }

        CellSkill(obj.Owner, cellSkill);

        obj.RemoveFromWorld();
        gameObject.SetActive(false);
    }

    private void CellSkill (Cell cell, CellSkill cellSkill) {
        // Each call clones the skill asset, so every cell gets its own instance with its own
        // target cell, while sharing this bomb's dice and the dungeon's character list.
        SingleCellIntervalDamageSkill skill = Instantiate(cellDamageSkill) 
            as SingleCellIntervalDamageSkill;
        skill.actor = null;
        skill.dice = dice;
        skill.duration = poisonDuration;
        skill.interval = 1f;
        skill.victims = Dungeon.active.Characters;
        skill.actor = gameObject;
        skill.cell = cell;
        // The skill is configured to tick once per second for poisonDuration seconds before it is
        // handed to the dungeon's CellSkill.
        cellSkill.PerformSkill(cell, skill, true);
    }
}
