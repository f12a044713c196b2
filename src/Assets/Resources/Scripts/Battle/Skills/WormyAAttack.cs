/*
 * Single-target attack whose only modifier is a slow, built from slowDuration and slowReduction
 * (default 1.5).
 */
using System.Collections.Generic;
using UnityEngine;

public class WormyAAttack : SingleTargetAttack
{
	public float slowDuration;
	public float slowReduction = 1.5f;
	

	protected override IEnumerable<Modifier> GetModifiers(){
		yield return new SlowModifier(slowDuration, slowReduction, true);
	}
}
