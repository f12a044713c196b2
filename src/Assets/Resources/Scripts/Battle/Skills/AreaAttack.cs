/*
 * Damages the actor's enemies that stand on walkable cells near the actor, and can also break
 * breakable objects on those cells. OnPreDelay starts the animation and turns the actor toward the
 * target. OnPostDelay collects the cells and damages the characters standing on them. If the actor
 * has no Character, every character on those cells is damaged instead of only enemies. The cells
 * stay in a field so that InitEffect can hand them to a TileAreaEffect, and DeInit clears them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;

public class AreaAttack : Skill
{
	protected Character character;
    public GameObject areaEffectPrefab;
	protected CharacterMovement2 movement;
	protected Animator animator;
	public bool hitBreakable;
	public HitType hitType;
	ICollection<Cell> cells;

	public override void Init()
    {
        base.Init();
        character = actor.GetComponent<Character>();
        animator = actor.GetComponent<Animator>();
        movement = actor.GetComponent<CharacterMovement2>();
    }
    
    protected override bool OnPreDelay()
    {
        if(animator != null) {
            animator.Set(animationTrigger);
        }
        
		if(movement != null){
			movement.Orient(target.transform.position);
   		}
        return true;
    }

    protected override bool OnPostDelay()
    {
		if(actor == null){
			return false;
		}

        // The range is floored before the cell query, so a maxRange of 2.7 becomes 2.
        var range = Mathf.FloorToInt(maxRange);
        cells = Grid.GetCellsInsideSquareDistance(actor.transform.position, range, Cell.Type.Walkable, false);
	    if (character != null)
	    {
	        IEnumerable<Character> enemies = Dungeon.active.GetEnemies(character);
		    // A null enemy list ends the step early with success, so breakables are not hit in
		    // that case.
		    if (enemies == null) {
			    return true;
		    }

	        // An enemy counts as inside when the cell under its position is one of the collected
	        // cells. The filter is deferred until DamageVictims enumerates it.
	        enemies = enemies.Where(e => {
	            Cell current = Dungeon.active.grid.WorldToCell(e.transform.position);
	            return cells.Contains(current);
	        });
	        DamageVictims(enemies, GetDamage());
	    }
	    else if (Dungeon.active != null)
	    {
	        var victims = Dungeon.active.Characters.Where(e => {
	            Cell current = Dungeon.active.grid.WorldToCell(e.transform.position);
	            return cells.Contains(current);
	        });           
	        DamageVictims(victims, GetDamage());
	    }
		
		
	    if(hitBreakable){
			foreach (var cell in cells)
			{
				var breakable = cell.GetOccupantOfType<IBreakable>();
				if(breakable != null){
					breakable.Break(hitType);
				}
			}
		}

		return true;
    }
    

	public override void DeInit()
    {
        base.DeInit();
		cells = null;
    }

	protected override void InitEffect(SkillEffect effect, GameObject target = null)
	{
		base.InitEffect(effect, target);
		var areaEffect = effect as TileAreaEffect;
		// Only a TileAreaEffect receives the cells. It gets the set stored by the last
		// OnPostDelay, which is null before that runs or after DeInit.
		if(areaEffect != null)
		{
			areaEffect.cells = cells;
		}
	}
}
