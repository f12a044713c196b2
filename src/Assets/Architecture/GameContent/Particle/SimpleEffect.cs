/*
 * Positions, rotates and optionally parents a skill effect relative to its actor and target.
 * CreateEffect picks a rotation, places the effect on the target or the actor, and then applies
 * the offset. Update re-snaps the effect to a followed target and re-copies the actor's rotation
 * each frame.
 */
using UnityEngine;

public class SimpleEffect : SkillEffect
{
	public Vector3 offset;
	public bool overTarget;
	public bool followTarget;
	public bool towardsTarget = true;
	public bool parentOrientation;
	public bool parentScale;
	public bool parentToParent;
	public bool faceCamera = true;
	public bool updateOrientation = true;
	
	public override void CreateEffect()
	{
		Quaternion rotation = Quaternion.identity;
		// Facing the camera takes priority over towardsTarget. Because faceCamera defaults to
		// true, the target-facing rotation applies only when faceCamera is switched off.
		if (this.faceCamera)
		{
			rotation = Camera.main.transform.rotation;
		}
		else if (this.towardsTarget && this.target != null && this.actor != null)
		{
			rotation = Quaternion.LookRotation(this.target.transform.position - this.actor.transform.position);
		}
		base.transform.rotation = rotation;
		// Copying the actor's rotation overrides whichever rotation was just chosen.
		if (this.actor != null && this.parentOrientation)
		{
			base.transform.rotation = this.actor.transform.rotation;
		}
		if (this.actor != null && this.parentScale)
		{
			base.transform.localScale = this.actor.transform.localScale;
		}
		Vector3 vector = Vector3.zero;
		if (this.target != null && this.overTarget)
		{
			vector = this.target.transform.position;
		}
		else if (this.actor != null)
		{
			vector = this.actor.transform.position;
		}
		base.transform.position = vector;
		// Parenting happens after placement, so the world position just set is kept, and later
		// movement of the actor carries the effect with it.
		if (this.actor != null && this.parentToParent)
		{
			base.transform.parent = this.actor.transform;
		}
		// The translation is in Self space, so the offset turns with the effect: an offset of
		// (0,0,1) lands one unit along the effect's own forward axis.
		base.transform.Translate(this.offset, Space.Self);
	}
	
	private void Update()
	{
		if (this.target != null && this.overTarget && this.followTarget)
		{
			base.transform.position = this.target.transform.position;
			base.transform.Translate(this.offset, Space.Self);
		}
		if (this.updateOrientation && this.parentOrientation && this.actor != null)
		{
			base.transform.rotation = this.actor.transform.rotation;
		}
	}
}
