/*
 * Puts an effect on its target at creation and, in Update, keeps it on the target until the
 * target's Character is dead.
 */
using UnityEngine;

public class TargetEffect : SkillEffect
{
	public bool updatePosition = true;
	private Character character;
	
	public override void CreateEffect()
	{
		if (this.target == null)
		{
			Debug.LogError("No target for this effect!");
			return;
		}
		// Null when the target has no Character; Update then follows the target with no death
		// check.
		this.character = this.target.GetComponent<Character>();
		base.transform.position = this.target.transform.position;
	}
	
	private void Update()
	{
		if (this.target == null || !this.updatePosition)
		{
			return;
		}
		if (this.character != null && this.character.Is(Character.State.Dead))
		{
			return;
		}
		// A dead Character leaves the effect where the target died.
		base.transform.position = this.target.transform.position;
	}
}
