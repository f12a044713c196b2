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
		Transform transform = this.actor.transform.Find(this.jointName);
		if (transform != null)
		{
			base.transform.position = transform.position;
			base.transform.parent = transform;
			if (this.parentScale)
			{
				base.transform.localScale = Vector3.one;
			}
			if (this.parentRotation)
			{
				base.transform.rotation = transform.rotation;
			}
			if (this.zeroRotation)
			{
				base.transform.localRotation = Quaternion.identity;
			}
			base.transform.localPosition = this.offset;
		}
		base.transform.rotation = this.actor.transform.rotation;
		base.CreateEffect();
	}
}
