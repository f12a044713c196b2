/*
 * Sends the actor to a cell and can wait for the movement to start and stop, using flags set by
 * movement events. Init subscribes only the listeners whose wait is positive, and DeInit removes
 * the same ones, so the two calls must be paired.
 */
using UnityEngine;
using System.Collections;

public class MoveAction : Action
{

	public Cell to;
	public float waitForStop;
	public float waitForStart;

	private bool started, stopped;

	protected CharacterMovement2 movement;

	public MoveAction ()
	{
	}

	public override void Init ()
	{
		base.Init ();
		movement = actor.GetComponent<CharacterMovement2> ();
		if (movement == null) {
			Debug.LogError ("Actor has no movement script!");
		}
		if (waitForStart > 0) {
			movement.OnStartMove += OnStartMoveListener;
		}
		if (waitForStop > 0) {
			movement.OnStop += OnStopListener;
		}
	}

	public override void DeInit ()
	{
		if (waitForStop > 0) {
			movement.OnStop -= OnStopListener;
		}
		if (waitForStart > 0) {
			movement.OnStartMove -= OnStartMoveListener;
		}
	}

	void OnStartMoveListener ()
	{
		started = true;
	}

	void OnStopListener ()
	{
		stopped = true;
	}

	public override IEnumerator Perform ()
	{
		movement.MoveToCell (to);
		if (waitForStart > 0) {
			yield return new WaitForSeconds (waitForStart);
			// Ends early if no move began within waitForStart seconds.
			if (!started) {
				yield break;
			}
		}
		if (waitForStop > 0) {
			// Checks once per frame and gives up after waitForStop seconds even if no stop
			// arrives.
			for (float waited = 0; waited < waitForStop && !stopped; waited += Time.deltaTime) {
				yield return null;
			}
		}
	}
}
