/*
 * Drives a door that opens when something enters its cell and closes when its cell and the
 * neighbouring door cell are both free. Each open or close is mirrored onto the neighbouring door,
 * flagged as not primary. Lock and Unlock spread to the neighbour only when called with this
 * door's own cell. The neighbour receives a cell it does not own, so it stops there. The memento
 * stores the blocked flag under open, along with the locked flag and the owner cell's column and
 * row.
 */
using UnityEngine;
using Extensions;
using DataStore;
using DataStore2;

/*
 * Handles door placement, open/close, and locking/unlocking
 * based on cell logic.
 */

[RequireComponent(typeof(InteractiveObject))]
public class DoorBehaviour : MonoBehaviour, Originator<IDoorData> {

	/// <summary>
	/// Set in Awake and added to the world at the transform position; its Owner cell supplies the
	/// enter and leave events and the grid coordinates.
	/// </summary>
	private InteractiveObject obj;

	public delegate void OnDoorEvent(InteractiveObject door);
	public delegate void OnPrimaryDoorEvent(InteractiveObject door, bool primary);

	// door state
	public bool open = false;
	private bool locked = false;
	public Transform pivot;

	/// <summary>
	/// The owner cell's blocking changes only while blocked is true; when blocked is false, locking
	/// or unlocking leaves the cell untouched.
	/// </summary>
	public bool Locked {
		get { return locked; }
		set {
			locked = value;
			if (locked && blocked && obj.Owner != null) {
				obj.Owner.SetBlocked (true);
			} else if (!locked && blocked && obj.Owner != null) {
				obj.Owner.SetBlocked (false);
			}
		}
	}

	/// <summary>
	/// True only on a door locked through another cell, meaning the neighbour side of a locked
	/// pair; Unlock clears it.
	/// </summary>
	private bool blocked = false;
	public string keyCode = "key";
	[HideInInspector] public bool initialized = false;

	public event OnDoorEvent OnDoorClose;       // Called when door has finished closing.
	public event OnDoorEvent OnDoorLock;        // Called when door is locked.
	public event OnDoorEvent OnDoorUnlock;      // Called when door is unlocked.
	public event OnPrimaryDoorEvent OnDoorOpen; // Called when door begins to open
    public event OnPrimaryDoorEvent OnDoorClosing; // Called when door is being closed.

	void Awake() {
		if (pivot == null) {
			Debug.LogError("No geometry defined for door");
		}

		obj = GetComponent<InteractiveObject>();
		if (obj == null) {
			Debug.LogError("The object must have an InteractiveObject script attached!");
		}

		// Must run before OnEnable, which dereferences obj.Owner to subscribe.
		obj.AddToWorld(transform.position, true);

	}

	void OnEnable() {

		obj.Owner.OnEnter += new Cell.CellHandler(OnEnterListener);
		obj.Owner.OnLeave += new Cell.CellHandler(OnLeaveListener);

	}

	void OnDisable() {
		if(obj.Owner != null) {
			obj.Owner.OnLeave -= new Cell.CellHandler(OnLeaveListener);
			obj.Owner.OnEnter -= new Cell.CellHandler(OnEnterListener);
		}
	}

	/// <summary>
	/// The saved open field holds blocked, mirroring CreateMemento; assigning through Locked lets
	/// the setter reapply cell blocking.
	/// </summary>
	public void SetMemento(Memento<IDoorData> memento) {
		IDoorData state = memento.GetState();
		blocked = state.open;
		Locked = state.locked;
	}

	public void CreateMemento(Memento<IDoorData> memento) {
		IDoorData state = memento.GetState();
		state.open = blocked;
		state.locked = Locked;
		state.x = obj.Owner.Col;
		state.y = obj.Owner.Row;
		memento.SetState(state);
	}

	public void SetGeoOffset(Vector3 offset) {
		pivot.Translate(offset, Space.Self);
	}

	/// <summary>
	/// The door on the entered side opens as primary, then its neighbour opens as secondary, so
	/// listeners can tell which side triggered it.
	/// </summary>
	private void OnEnterListener(Cell cell) {
		if (!locked && !open) {
			Open(true);

			Cell neighbor = Room.TryGetNeighborDoor (obj.Owner);
			if (neighbor != null && neighbor.gameObject != null) {
				DoorBehaviour neighborDoor = neighbor.gameObject.GetComponent<DoorBehaviour> ();
				neighborDoor.Open (false);
			}
		}
	}

	/// <summary>
	/// Example: door A locks with its own cell, so A.blocked is false. Neighbour B then gets Lock
	/// with A's cell, so B.blocked is true and B does not recurse. If the cell is still reserved,
	/// the close path runs so an open door shuts.
	/// </summary>
	public void Lock(Cell lockcell) {

		if (locked) return;

		blocked = (obj.Owner != lockcell);

		Locked = true;

		if(OnDoorLock != null) OnDoorLock(obj);

		if (obj.Owner == lockcell) {
			Cell neighbor = Room.TryGetNeighborDoor (lockcell);
			if (neighbor != null && neighbor.gameObject != null) {
				DoorBehaviour neighborDoor = neighbor.gameObject.GetComponent<DoorBehaviour> ();
				neighborDoor.Lock (lockcell);
			}
		}

		if (lockcell.Reserver != default(GameObject)) {
			OnLeaveListener (lockcell);
		}
	}

	/// <summary>
	/// Spreads to the neighbour the same way as Lock; if the cell is still reserved, the door
	/// reopens through the enter path.
	/// </summary>
	public void Unlock(Cell unlockCell) {

		if (!locked) return;

		Locked = false;
		blocked = false;

		if (OnDoorUnlock != null) OnDoorUnlock(obj);

		if (obj.Owner == unlockCell) {
			Cell neighbor = Room.TryGetNeighborDoor (unlockCell);
			if (neighbor != null && neighbor.gameObject != null) {
				DoorBehaviour neighborDoor = neighbor.gameObject.GetComponent<DoorBehaviour> ();
				neighborDoor.Unlock (unlockCell);
			}
		}

		if (unlockCell.Reserver != default(GameObject)) {
			OnEnterListener (unlockCell);
		}

	}

	void OnLeaveListener(Cell cell) {
		if (!open) return;

		// Closes only when no neighbour door exists or its cell is not reserved, so the pair stays
		// open while either side is occupied.
		Cell neighbor = Room.TryGetNeighborDoor (obj.Owner);
		if (neighbor == null || neighbor.Reserver == default(GameObject)) {
			Close (true);

			if (neighbor != null && neighbor.gameObject != null) {
				DoorBehaviour neighborDoor = neighbor.gameObject.GetComponent<DoorBehaviour> ();
				neighborDoor.Close (false);
			}
		}
	}

	/// <summary>
	/// Public hook that only raises OnDoorClose; nothing in this class calls it.
	/// </summary>
	public void Closed() {
        if(OnDoorClose != null) {
			OnDoorClose(obj);
		}
	}


    /// <summary>
    /// The event fires only on a real open-to-closed change.
    /// </summary>
    private void Close(bool primary) {
		if (open) {
			open = false;
            if (OnDoorClosing != null)
            {
                OnDoorClosing(obj, primary);
            }
		}
	}

	/// <summary>
	/// Refused while locked, and the event fires only on a real closed-to-open change.
	/// </summary>
	private void Open(bool primary) {
		if (!locked && !open) {
			open = true;
			if (OnDoorOpen != null) {
				OnDoorOpen(obj, primary);
			}
		}
	}

}
