/*
 * Lets subclasses raise a start event and any caller raise a stop event, each passing this
 * component to its subscribers.
 */
using System;
using UnityEngine;

public class ActionBehaviour : MonoBehaviour
{
	public event Action<ActionBehaviour> OnStartBehaviour;
	public event Action<ActionBehaviour> OnStopBehaviour;

	protected void StartBehaviour ()
	{
		if (OnStartBehaviour != null)
			OnStartBehaviour(this);
	}

	public virtual void StopBehaviour ()
	{
		if (OnStopBehaviour != null)
			OnStopBehaviour(this);
	}
}
