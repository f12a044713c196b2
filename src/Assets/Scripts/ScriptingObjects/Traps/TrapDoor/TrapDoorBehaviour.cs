/*
 * Couples a DoorBehaviour to animation, sound and the combat state of its room. Awake hooks the
 * door's lock, unlock and closing events; the lock and unlock handlers set the open and locked
 * animator bools and play a gate sound. Start subscribes to cell-enter events of the door's own
 * cell and of every other door cell in its room. OnEnable subscribes to the dungeon's character
 * added and removed events. Each of these calls UpdateLock, which locks the door while the player
 * is in this room with enemies and unlocks it otherwise.
 */
using DarkTonic.MasterAudio;
using Extensions;
using UnityEngine;

public class TrapDoorBehaviour : MonoBehaviour
{
    #region Fields

    public Animator animator;
    public AnimationParameters openBool = AnimationParameters.OpenBool;
    /// <summary>
    /// The default locked parameter is WalkBool; either bool can be changed per instance in the
    /// inspector.
    /// </summary>
    public AnimationParameters lockedBool = AnimationParameters.WalkBool;

    private DoorBehaviour door;
    private InteractiveObject obj;

    #endregion
    
    private void Awake()
    {
        door = GetComponent<DoorBehaviour>();
        if (door == null)
        {
            Debug.LogError("No DoorBehaviour script attached!");
        }

        obj = GetComponent<InteractiveObject>();
        if (obj == null)
        {
            Debug.LogError("No Interactive script attached!");
        }

        door.OnDoorLock += OnDoorLockListener;
        door.OnDoorUnlock += OnDoorUnlockListener;
        door.OnDoorClosing += OnDoorClosingListener;
    }

    private void Start()
    {
        if (obj.Owner == null)
        {
            return;
        }

        obj.Owner.OnEnter += OnEnterListener;

        // The other door cells of the same room are watched too, so entering the room through any
        // door updates this one; the owner cell is skipped because it was subscribed above.
        for (int i = 0; i < obj.Owner.room.doors.Count; ++i)
        {
            if (obj.Owner.room.doors[i] == obj.Owner)
            {
                continue;
            }

            obj.Owner.room.doors[i].OnEnter += OnEnterListener;
        }

        // init anim
        animator.Set(openBool, !door.Locked);
        animator.Set(lockedBool, door.Locked);
    }

    private void OnDestroy()
    {
        door.OnDoorLock -= OnDoorLockListener;
        door.OnDoorUnlock -= OnDoorUnlockListener;
        door.OnDoorClosing -= OnDoorClosingListener;

		if (obj.Owner == null)
		{
			return;
		}

		obj.Owner.OnEnter -= OnEnterListener;

		// Mirrors the subscriptions made in Start, skipping the owner cell in the same way.
		for (int i = 0; i < obj.Owner.room.doors.Count; ++i)
		{
			if (obj.Owner.room.doors[i] == obj.Owner)
			{
				continue;
			}

			obj.Owner.room.doors[i].OnEnter -= OnEnterListener;
		}
	}

    private void OnEnable()
    {
        Dungeon.active.OnCharacterAdded += OnCharacterEvent;
        Dungeon.active.OnCharacterRemoved += OnCharacterEvent;
    }

    private void OnDisable()
    {
        if (Dungeon.active != null)
        {
            Dungeon.active.OnCharacterAdded -= OnCharacterEvent;
            Dungeon.active.OnCharacterRemoved -= OnCharacterEvent;    
        }

    }

    #region Listeners

    private void OnDoorClosingListener(InteractiveObject door, bool primary)
    {
        var doorBehaviour = door.GetComponent<DoorBehaviour>();
        // Closing is acknowledged at once by calling Closed on the door that raised the event.
        doorBehaviour.Closed();
    }

    private void OnDoorUnlockListener(InteractiveObject door)
    {
        animator.Set(openBool, true);
        animator.Set(lockedBool, false);

        if (MasterAudio.SafeInstance != null)
        {
            MasterAudio.PlaySound3DAtVector3(AudioParameters.GateOpen, transform.position);
        }
    }

    private void OnDoorLockListener(InteractiveObject door)
    {
        animator.Set(openBool, false);
        animator.Set(lockedBool, true);

        if (MasterAudio.SafeInstance != null)
        {
            MasterAudio.PlaySound3DAtVector3(AudioParameters.GateClose, transform.position);
        }
    }

    private void OnEnterListener(Cell cell)
    {
        UpdateLock();
    }

    private void OnCharacterEvent(Character character)
    {
        UpdateLock();
    }

    #endregion

    #region Private

    private void UpdateLock()
    {
        if (Dungeon.active.Player == null || obj.Owner == null)
        {
            return;
        }

        var currentRoom = Dungeon.active.grid.WorldToRoom(Dungeon.active.PlayerPosition);
        // Only the room the player stands in is checked; doors of other rooms keep their current
        // state.
        if (currentRoom != obj.Owner.room)
        {
            return;
        }

        bool hostilesInRoom = Room.EnemiesInRoom(currentRoom);
        if (hostilesInRoom)
        {
            // Lock is requested on every update while enemies are present, but Unlock is requested
            // only for a door that is currently locked.
            door.Lock(obj.Owner);
        }
        else if (door.Locked)
        {
            door.Unlock(obj.Owner);
        }
    }
    #endregion
}
