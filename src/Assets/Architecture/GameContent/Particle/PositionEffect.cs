/*
 * Places the effect at a position set from code plus an offset set in the inspector.
 */
using UnityEngine;

public class PositionEffect : SkillEffect
{
	[HideInInspector]
	public Vector3 position;
	public Vector3 offset;
	
	public override void CreateEffect()
	{
		base.transform.position = this.position + this.offset;
	}
}
