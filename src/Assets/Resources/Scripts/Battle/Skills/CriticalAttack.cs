/*
 * Single-target attack whose damage is made critical before the base class applies it.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class CriticalAttack : SingleTargetAttack
{
	protected override void DamageVictim(Character victim, Damage damage)
	{
		damage.MakeCritical();
		base.DamageVictim(victim, damage);
	}

}
