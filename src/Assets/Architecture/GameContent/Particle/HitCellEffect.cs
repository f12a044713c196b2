/*
 * Snaps a skill effect to the world position of the grid cell under its target, and destroys the
 * effect when there is no target or no cell is found.
 */
using System;
using UnityEngine;

public class HitCellEffect : SkillEffect
{
	public override void CreateEffect()
	{
		if (this.target == null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		Cell cell = Dungeon.active.grid.WorldToCell(this.target.transform.position);
		if (cell == null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		base.transform.position = cell.ToWorld();
	}
}
