/*
 * Ties this room's doors to the dungeon's room visibility and saves the room's explored flag.
 * While enabled, it listens to the open and close events of each door cell's DoorBehaviour.
 * Opening a door shows the room behind the neighboring door. Closing hides that room unless the
 * player occupies it, or at once if that door is locked and the player is elsewhere.
 */
using System.Linq;
using UnityEngine;
using DataStore;
using DataStore2;

public class DungeonRoom : MonoBehaviour, Originator<IRoomData>
{
  public Room room;

  void OnEnable()
  {
    foreach(var cell in room.doors)
    {
      var door = cell.gameObject.GetComponent<DoorBehaviour>();
      if(door == null)
      {
        Debug.LogError("Door does not have a door behaviour");
      }

      door.OnDoorOpen += OnDoorOpenListener;
      door.OnDoorClose += OnDoorCloseListener;
    }
  }

  /// <summary>
  /// Removes the handlers added in OnEnable, so re-enabling does not register them twice.
  /// </summary>
  void OnDisable()
  {
    foreach (var cell in room.doors)
    {
      var door = cell.gameObject.GetComponent<DoorBehaviour>();
      if (door == null)
      {
        Debug.LogError("Door does not have a door behaviour");
      }

      door.OnDoorOpen -= OnDoorOpenListener;
      door.OnDoorClose -= OnDoorCloseListener;
    }
  }

  #region Serialization

  public void SetMemento(Memento<IRoomData> memento)
  {
    var rdata = memento.GetState();

    room.explored = rdata.explored;
  }

  /// <summary>
  /// Only explored is overwritten before writing back, so other fields of the stored state keep
  /// their values.
  /// </summary>
  public void CreateMemento(Memento<IRoomData> memento)
  {
    var rdata = memento.GetState();

    rdata.explored = room.explored;

    memento.SetState(rdata);
  }

  #endregion

  void OnDoorOpenListener(InteractiveObject obj, bool primary)
  {
    Cell cell = Room.TryGetNeighborDoor(obj.Owner);
    if(cell != null)
    {
      Dungeon.active.ShowRoom(cell.room);
    }
  }

  void OnDoorCloseListener(InteractiveObject obj)
  {
    Cell cell = Room.TryGetNeighborDoor(obj.Owner);
    if (cell == null)
      return;

    var door = cell.gameObject.GetComponent<DoorBehaviour>();
    if (door != null)
    {
      // A locked neighbor door hides its room whenever the player stands outside it, skipping the
      // occupancy check.
      if (door.Locked && Dungeon.active.Player != null)
      {
        var from = Dungeon.active.grid.WorldToRoom(Dungeon.active.PlayerPosition);
        if (cell.room != from)
        {
          Dungeon.active.HideRoom(cell.room);
          return;
        }
      }
    }

    if (!IsOccupied(cell.room))
    {
      Dungeon.active.HideRoom(cell.room);
    }
  }

  /// <summary>
  /// Occupied means the player's cell is in the room, or a door's neighbor is the player's cell or
  /// is reserved.
  /// </summary>
  static bool IsOccupied(Room room)
  {
    if (room == null)
      return false;

    var player = Dungeon.active.Player;
    var pcell = Dungeon.active.grid.WorldToCell(player.transform.position);
    if(room == pcell.room)
      return true;

    return room.doors.Any(d => { var neighborDoor = Room.TryGetNeighborDoor(d);
                                 return neighborDoor != null ? neighborDoor == pcell || neighborDoor.IsReserved : false;  });
  }
}
