/*
 * Relays error and fatal messages to static event subscribers; a Display call does nothing when
 * nobody has subscribed.
 */
using UnityEngine;
using System;

public static class NativeCallbacks
{
	public static event Action<string> OnErrorMessage;
	public static event Action<string> OnFatalMessage;

	public static void DisplayError(string message)
	{
		if(OnErrorMessage != null)
			OnErrorMessage(message);
	}

	public static void DisplayFatal(string message)
	{
		if(OnFatalMessage != null)
			OnFatalMessage(message);
	}
}
