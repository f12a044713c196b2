using DarkTonic.MasterAudio;
using UnityEngine;

public class LightningEffect : SkillEffect
{
	private Transform wt;
	public float length = 2f;
	public Vector3 targetOffset = Vector3.one;

	public override void CreateEffect( )
	{
		if(actor == null || target == null) return;
		var loadout = actor.GetComponent<CharacterLoadout>();
		if(loadout != null)
		{
			wt = loadout.GetEquipmentTransform(EquipmentType.Weapon);
		}
		if(wt == null)
		{
			wt = actor.transform;
		}
		transform.position = wt.transform.position;
		transform.parent = wt;
		PositionLightning();
	}

	private void PositionLightning()
	{
		Vector3 toTarget = target.transform.position + targetOffset - wt.position;
		Quaternion rot = Quaternion.LookRotation(toTarget);
		transform.rotation = rot;
		transform.position = wt.position;
		transform.localScale = Vector3.one * (toTarget.magnitude / length);
	}

	private void Update()
	{
		if(wt == null || target == null) return;
		PositionLightning();
	}
}
