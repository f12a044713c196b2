/*
 * After the skill's delay, plays the actor's block animation if it has an Animator, takes one
 * durability from the shield and plays the block sound at the actor.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class BlockSkill : Skill
{
	protected Animator animator;
	CharacterLoadout loadout;

	public override void Init()
	{
		base.Init();
		animator = actor.GetComponent<Animator>();
		loadout = actor.GetComponent<CharacterLoadout>();
		if (loadout == null)
		{
			Debug.LogError("No character loadout!");
		}
	}

	protected override bool OnPostDelay()
	{
		// Without an actor, nothing happens and false is returned.
		if (actor == null)
		{
			return false;
		}

		if (animator != null)
		{
			animator.Set(animationTrigger);
		}

		loadout.LoseDurability(EquipmentType.Shield, 1);

		MasterAudio.PlaySound3DAtVector3(
			AudioParameters.Block,
			actor.transform.position
			);
		return true;
	}
	
}
