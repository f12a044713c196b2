/*
 * Stretches a lightning object from the actor's weapon, or from the actor itself, toward the
 * target plus an offset, and re-aims it every frame while both exist. CreateEffect must run first
 * to set the anchor; until then Update does nothing.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class LightningEffect : SkillEffect
{
	private Transform weaponTransform;
	public float length = 2f;
	public Vector3 targetOffset = Vector3.one;

	public override void CreateEffect( )
	{
		if(actor == null || target == null) return;
		var loadout = actor.GetComponent<CharacterLoadout>();
		if(loadout != null)
		{
			weaponTransform = loadout.GetEquipmentTransform(EquipmentType.Weapon);
		}
		if(weaponTransform == null)
		{
			weaponTransform = actor.transform;
		}
		transform.position = weaponTransform.transform.position;
		// Parenting keeps the bolt attached to the weapon between re-aims.
		transform.parent = weaponTransform;
		PositionLightning();
	}

	private void PositionLightning()
	{
		Vector3 toTarget = target.transform.position + targetOffset - weaponTransform.position;
		Quaternion rot = Quaternion.LookRotation(toTarget);
		transform.rotation = rot;
		transform.position = weaponTransform.position;
		// Assumes the unscaled model spans length units: a 6-unit gap with length 2 gives scale 3.
		transform.localScale = Vector3.one * (toTarget.magnitude / length);
	}

	private void Update()
	{
		if(weaponTransform == null || target == null) return;
		PositionLightning();
	}
}
