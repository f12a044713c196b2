/*
 * Tracks one dungeon room: its floor, wall and door cells, its rect and bounds, its scene objects,
 * and the optional feature data that marks it as premade. Neighbors are found through door cells:
 * each door is matched to an adjacent door cell that belongs to a different room. Callers need to
 * fill in the door cells, and the rooms of adjacent cells, before calling CalculateNeighbors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Room {
    public List<Cell> floors;
    public List<Cell> walls;
    public List<Cell> doors;
    public ICollection<Room> neighbors;

    public Cell center;

    public GameObject gameObject;
    public GameObject gridGameObject;

    public Bounds bounds;

    public bool explored = false;

    public Recti rect;

    public bool tunnel;
    public int id;

    public Room() {
        floors = new List<Cell>();
        walls = new List<Cell>();
        doors = new List<Cell>();
    }

    public DataStore.FeatureData featureData;

    public Visibility visibility = Visibility.Hidden;

    /// <summary>
    /// True only when feature data is attached. The two properties below also read false when it is
    /// missing.
    /// </summary>
    public bool isPremade {
        get {
            return featureData != null;
        }
    }

    public bool dynamicContent {
        get {
            return (featureData != null) && featureData.dynamicContent;
        }
    }

    public bool populate {
        get {
            return (featureData != null) && featureData.populate;
        }
    }

    /// <summary>
    /// Based on if the room is underground.
    /// </summary>
    /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
    public bool IsActive {
        // Requires gameObject to be set. A room counts as active only while it is active in the
        // hierarchy and its local height is zero or above.
        get {
            return gameObject.activeInHierarchy && gameObject.transform.localPosition.y >= 0;
        }
    }

    /// <summary>
    /// Rebuilds the list on every call. A room reached through two doors is added twice.
    /// </summary>
    public void CalculateNeighbors() {
        neighbors = new List<Room>();
        foreach (var door in doors) {
            var neighborDoor = TryGetNeighborDoor(door);
            if (neighborDoor != null) {
                // Can't assert since might not be populated yet
                if (neighborDoor.room != null) {
                    neighbors.Add(neighborDoor.room);
                }
            }
        }
    }

    public Cell GetNeighborDoor(Cell cell) {
        // Accepts only cells in this room's own door list. Any other cell logs a warning and
        // returns null.
        if (!doors.Contains(cell)) {
            Debug.LogWarning("Room does not contain cell "+cell);
            return null;
        } else {
            return TryGetNeighborDoor(cell);
        }
    }

    public static Cell TryGetNeighborDoor(Cell cell) {
        // Returns the first major neighbor that is a door and lies in a different room. If none is
        // found, it logs an error and returns null.
        var neighbors = cell.GetMajorNeighbors();
        foreach (var neighbor in neighbors) {
            if (neighbor != null && neighbor.room != cell.room && neighbor.IsAnyType(Cell.Type.Door))
                return neighbor;
        }
        Debug.LogError("Could not find neighboring door");
        return null;
    }

    public static bool EnemiesInRoom(Room room) {
        return Dungeon.active.Characters.Any(c => {
            if (c == null || c.side != Character.Side.Enemies)
                return false;
            // Each enemy's world position is mapped to a room through the active grid. Null
            // characters are skipped.
            var cellRoom = Dungeon.active.grid.WorldToRoom(c.transform.position);
            return cellRoom == room;
        });
    }

    public override string ToString() {
        return id.ToString();
    }

    public enum Visibility {
        Shown,
        Hidden,
        Showing,
        Hiding,
    }
}
