/*
 * Places a skill effect at its target plus a fixed offset and gives it a random turn about the
 * vertical axis. With no target, it stays where it is.
 */
using System;
using UnityEngine;

public class HitEffect : SkillEffect
{
	public Vector3 offset;
	
	public override void CreateEffect()
	{
		if (this.target == null)
		{
			return;
		}
		base.transform.position = this.target.transform.position + this.offset;
		base.transform.rotation = Quaternion.Euler(new Vector3(0f, UnityEngine.Random.Range(0f, 360f), 0f));
	}
}
