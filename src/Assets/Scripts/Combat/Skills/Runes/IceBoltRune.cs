/*
 * After the base single-target rune hit succeeds, this rune spawns the ice cube prefab at the
 * centre of the target's grid cell.
 */
using UnityEngine;

public class IceBoltRune : SingleTargetRune {
    public GameObject iceCubePrefab;
    protected override bool OnPostDelay() {
		if (!base.OnPostDelay()) {
			return false;
		}
		var cell = Dungeon.active.grid.WorldToCell(target.transform.position);
        Instantiate(iceCubePrefab, cell.ToWorld(), Quaternion.identity);
		return true;
	}
}
