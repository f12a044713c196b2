/*
 * Drives a cage door's lock animation and gate sounds from the events of the DoorBehaviour on the
 * same object. Awake subscribes to its lock, unlock and closing events and OnDestroy removes those
 * handlers. Start copies the door's current lock state into the animator so the first pose matches
 * without waiting for an event.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using Extensions;

[RequireComponent(typeof(DoorBehaviour))]
public class CageDoorBehaviour : MonoBehaviour
{
	private InteractiveObject obj;
	private DoorBehaviour door;
	public Animator animator;

	/// <summary>
	/// The open bool parameter is reused as the lock flag here: it is set true while the door is
	/// locked and false once unlocked.
	/// </summary>
	private AnimationParameters lockAnimBool = AnimationParameters.OpenBool;

	void Awake()
	{
		this.door = GetComponent<DoorBehaviour>();
		if (this.door == null)
		{
			Debug.LogError("No DoorBehaviour script attached!");
		}

		this.obj = GetComponent<InteractiveObject>();
		if (this.obj == null)
		{
			Debug.LogError("No Interactive script attached!");
		}

		if (this.animator == null)
		{
			Debug.LogError("Animator component not defined!");
		}

		door.OnDoorLock += OnDoorLockListener;
		door.OnDoorUnlock += OnDoorUnlockListener;
		door.OnDoorClosing += OnDoorClosingListener;
	}

	void Start()
	{
		// Syncs the animator with Locked so a cage that starts locked shows the locked pose even
		// though no lock event has fired yet.
		animator.Set(lockAnimBool, this.door.Locked);
	}

	void OnDestroy()
	{
		this.door.OnDoorLock -= OnDoorLockListener;
		this.door.OnDoorUnlock -= OnDoorUnlockListener;
		this.door.OnDoorClosing -= OnDoorClosingListener;
	}

	void OnDoorClosingListener(InteractiveObject door, bool primary)
	{
		// Closed is called on the DoorBehaviour of the object passed with the event, not through
		// the cached door field.
		var doorBehaviour = door.GetComponent<DoorBehaviour>();
		doorBehaviour.Closed();
	}

	void OnDoorUnlockListener(InteractiveObject door)
	{
		animator.Set(lockAnimBool, false);
		MasterAudio.PlaySound3DAtVector3(AudioParameters.GateOpen, transform.position);
	}

	void OnDoorLockListener(InteractiveObject door)
	{
		animator.Set(lockAnimBool, true);
		MasterAudio.PlaySound3DAtVector3(AudioParameters.GateClose, transform.position);
	}
}
