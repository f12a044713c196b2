/*
 * Fires an animator trigger on the actor, then holds the action for its duration; Init must run
 * first so the Animator is fetched.
 */
using UnityEngine;
using System.Collections;
using Extensions;

public class AnimationAction : Action
{

	public AnimationParameters trigger;

	protected Animator animator;

	public AnimationAction ()
	{
	}

	public override void Init ()
	{
		base.Init ();
		animator = actor.GetComponent<Animator> ();
		if (animator == null) {
			Debug.LogError ("Actor has no animator script!");
		}
	}

	public override IEnumerator Perform ()
	{
		// None skips the trigger but still waits.
		if (trigger != AnimationParameters.None) {
			animator.Set (trigger);
		}
		yield return new WaitForSeconds (duration);
	}
}
