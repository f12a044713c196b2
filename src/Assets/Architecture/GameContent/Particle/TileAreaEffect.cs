/*
 * Spawns one child tile per given cell, at that cell's world position and with the prefab's own
 * rotation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TileAreaEffect : SkillEffect
{
	public GameObject tilePrefab;
	public ICollection<Cell> cells;
	
	public override void CreateEffect()
	{
		if (this.actor == null)
		{
			this.Stop();
		}
		foreach (Cell cell in this.cells)
		{
			GameObject tile = UnityEngine.Object.Instantiate<GameObject>(this.tilePrefab, cell.ToWorld(), this.tilePrefab.transform.rotation);
			// Parenting ties each tile to this effect's transform.
			tile.transform.parent = base.transform;
		}
	}
}
