/*
 * A single-target melee attack that also takes one weapon durability point from the attacker on
 * its first damaging hit after Init; victims named "DUMMY" cost no durability.
 */
using UnityEngine;

public class NormalMeleeAttack : SingleTargetAttack {
    private CharacterLoadout loadout;
    private bool _hit;
    public override void Init() {
		base.Init();
		loadout = actor.GetComponent<CharacterLoadout>();
		if (loadout == null) {
			Debug.LogError("No character loadout!");
			
        }
        _hit = false;
	}
	protected override void DamageVictim(Character victim, Damage damage) {
		base.DamageVictim(victim, damage);
        if (victim.name.Equals("DUMMY")) {
            return;
        }
        // _hit is reset only in Init, so at most one durability point is lost per Init.
        if (!_hit && loadout != null) {
            loadout.LoseDurability(EquipmentType.Weapon, 1);
            _hit = true;
        }
    }
}
