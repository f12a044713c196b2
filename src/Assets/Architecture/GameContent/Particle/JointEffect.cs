/*
 * Attaches an effect to a named joint of the actor, with optional scale, rotation and offset
 * rules, then defers to the base effect.
 */
using UnityEngine;

public class JointEffect : SkillEffect
{
	public string jointName;
	public bool parentScale;
	public bool parentRotation;
	public bool zeroRotation;
	public Vector3 offset;
	
	public JointEffect()
	{
		this.offset = Vector3.zero;
	}
	
	public override void CreateEffect()
	{
		if (this.actor == null)
		{
			return;
		}
		Transform joint = this.actor.transform.Find(this.jointName);
		if (joint != null)
		{
			base.transform.position = joint.position;
			// Parenting comes first so the scale, rotation and offset below are taken relative to
			// the joint.
			base.transform.parent = joint;
			if (this.parentScale)
			{
				base.transform.localScale = Vector3.one;
			}
			if (this.parentRotation)
			{
				base.transform.rotation = joint.rotation;
			}
			if (this.zeroRotation)
			{
				base.transform.localRotation = Quaternion.identity;
			}
			// Offset is local, so it moves with the joint.
			base.transform.localPosition = this.offset;
		}
		// Runs whether or not the joint was found and sets world rotation to the actor's after the
		// joint-based choices above.
		base.transform.rotation = this.actor.transform.rotation;
		base.CreateEffect();
	}
}
