/*
 * Walks a character to an interactive object and performs a TriggerAction on it once in reach.
 * Trigger stores the target and starts the Triggering coroutine. That coroutine uses TargetInRange
 * to test the position or pick a neighbour cell to walk to, moves through CharacterMovement2, and
 * repeats until the action runs or the target loses its owner cell. StopBehaviour clears the
 * target and stops the coroutine, and it also runs when the object is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using MoreLinq;

using UnityEngine;

public class TriggerBehaviour : ActionBehaviour
{
	private CharacterMovement2 movement;
	private CharacterLoadout loadout;
	private InteractiveObject target;
	
	private void Awake()
	{
		movement = GetComponent<CharacterMovement2>();
		if (movement == null)
		{
			Debug.LogError("No movement found!");
		}

		loadout = GetComponent<CharacterLoadout>();
		if (loadout == null)
		{
			Debug.LogError("No loadout found!");
		}
	}

    private void OnDisable()
    {
        StopBehaviour();
    }
    
    public void Trigger(InteractiveObject target)
	{
		// Triggering the current target again is ignored, so a running approach is not restarted.
		if (target == this.target)
			return;
		this.target = target;

		StartBehaviour();
		StartCoroutine(Triggering());
	}

	public override void StopBehaviour()
	{
        // Makes repeated stops harmless; the coroutine calls this again when it exits.
        if (this.target == null)
        {
            return;
        }

        this.target = null;

        base.StopBehaviour ();
        StopAllCoroutines();
    }

	//targetCell could be modified if return false
	private bool TargetInRange(ref Cell targetCell)
	{
		var pos = transform.position;
		var cell = Dungeon.active.grid.WorldToCell(pos);

		if (target.triggerDirection == NeighborMask.Self)
		{
			return cell == targetCell;
		}
		else
		{
			// Only walkable cells in the target's trigger directions count as places to trigger
			// from.
			var neighbors = targetCell.GetNeighbors(target.triggerDirection).Where(c => c.Walkable);
			if (neighbors.Contains(cell))
			{
				return true;
			}
			else
			{
				if (neighbors.Any())
				{
					// Points the caller at the nearest such cell by squared distance; if none
					// exist, targetCell stays the target's own cell.
					targetCell = neighbors.MinBy(c => (pos - c.ToWorld()).sqrMagnitude);
				}

				return false;
			}
		}
	}

	private IEnumerator Triggering()
	{
		while (this.target != null && this.target.Owner != null)
		{
			var targetCell = this.target.Owner;
			if (TargetInRange(ref targetCell) && !movement.IsMoving)
			{
				var action = new TriggerAction();
				action.actor = gameObject;
				action.target = this.target.Owner;

				var trigger = AnimationParameters.None;
				// Breakable objects and these traps are hit with the equipped weapon's timing and
				// animation; other targets get no animation.
				if (this.target.GetComponent<BreakableBehaviour>() != null ||
					this.target.GetComponent<BarricadeTrapBehaviour>() != null ||
					this.target.GetComponent<ExplosionBarrelTrapBehaviour>() != null)
				{
					var weapon = loadout.GetEquipment(EquipmentType.Weapon);
					if (weapon != null)
					{
						action.delay = weapon.hitTime;
						trigger = weapon.GetDefaultSkillAnimationTrigger();
					}
				}

				action.trigger = trigger;
				action.effectDelay = Time.deltaTime;

				action.Init();
				yield return StartCoroutine(action.Perform());
				action.DeInit();
				break;
			}
			else
			{
				movement.MoveToCell(targetCell);
				if (!movement.IsMoving)
				{
					// Movement could not start, so the behaviour stops; the cleared target then
					// ends the loop.
					this.StopBehaviour();
				}

				while (movement.IsMoving)
					yield return null;
			}
		}

		this.StopBehaviour();
	}
}
