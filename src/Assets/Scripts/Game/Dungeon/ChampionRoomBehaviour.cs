/*
 * Locks a room's doors while the player is inside it and enemies remain, and unlocks them
 * otherwise. Awake finds the room at this object's position. Start either gives up, when the
 * unlocked level is above the current level, or collects the DoorBehaviour on each door cell. The
 * dungeon's character add and remove events and each door cell's enter event all call UpdateRoom,
 * which compares the player's room with this room and locks or unlocks the doors. Entering a door
 * cell as the player also raises OnPlayerEnter.
 */
using System.Collections.Generic;

using UnityEngine;

using Extensions;

public class ChampionRoomBehaviour : MonoBehaviour
{
    Room room;
    /// <summary>
    /// Built in Start; UpdateDoors does nothing while this is null.
    /// </summary>
    List<DoorBehaviour> doors;

    public System.Action OnPlayerEnter;

    void Awake()
    {
        room = Dungeon.active.grid.WorldToRoom(transform.position);
        if (room == null)
        {
            Debug.LogError("No room found!");
        }
    }

    void Start()
    {
        int championLevel = DungeonState.ddata.resources.levelUnlocked;
        int currentLevel = DungeonState.ddata.level;
        // Disabling here triggers OnDisable, which unsubscribes the listeners that OnEnable
        // attached.
        if (championLevel > currentLevel)
        {
            UpdateDoors(false);
            enabled = false;
            return;
        }

        doors = new List<DoorBehaviour>();
        foreach (Cell doorCell in room.doors)
        {
            DoorBehaviour doorOcc = doorCell.GetOccupantOfType<DoorBehaviour>();
            if (doorOcc == null)
            {
                Debug.LogError("No door on door cell!");
            }

            DoorBehaviour door = doorOcc.GetComponent<DoorBehaviour>();
            doors.Add(door);
        }

        // Unity calls OnEnable before Start, so the UpdateRoom call in OnEnable runs before doors
        // exist; this call applies the first real lock state.
        UpdateRoom();
    }

    void OnEnable()
    {
        Dungeon.active.OnCharacterAdded += OnCharacterEvent;
        Dungeon.active.OnCharacterRemoved += OnCharacterEvent;

        foreach (Cell cell in room.doors) { cell.OnEnter += OnEnterListener; }
        UpdateRoom();
    }

    void OnDisable()
    {
        if (Dungeon.active != null)
        {
            Dungeon.active.OnCharacterAdded -= OnCharacterEvent;
            Dungeon.active.OnCharacterRemoved -= OnCharacterEvent;
        }

        foreach (Cell cell in room.doors) { cell.OnEnter -= OnEnterListener; }
    }

    void OnEnterListener(Cell cell)
    {
        // Only a door cell reserved by the player counts as the player entering; any other entry
        // just refreshes the lock state.
        if (cell.Reserver == Dungeon.active.Player)
        {
            if(OnPlayerEnter != null) {
                OnPlayerEnter();
            }
        }

        UpdateRoom();
    }

    void OnCharacterEvent(Character character) {
        UpdateRoom();
    }

    void UpdateRoom() {
        if (Dungeon.active.Player == null) return;

        Room playerRoom = Dungeon.active.grid.WorldToRoom(Dungeon.active.PlayerPosition);

        // For example, the player standing in a neighbouring room with enemies still here gives
        // active false, so the doors unlock.
        bool active = (playerRoom == room);

        var enemies = Room.EnemiesInRoom(room);

        if (active && enemies)
        {
            UpdateDoors(true);
        }
        else
        {
            UpdateDoors(false);
        }
    }

    void UpdateDoors(bool locked) {
        if (doors == null) return;

        foreach (DoorBehaviour door in doors)
        {
            Cell cell = Dungeon.active.grid.WorldToCell(door.transform.position);
            // Only doors whose state differs are changed, so repeated updates do not call Lock or
            // Unlock again on doors already in that state.
            if (locked && !door.Locked)
            {
                door.Lock(cell);
            }
            else if (!locked && door.Locked)
            {
                door.Unlock(cell);
            }
        }
    }
}
