/*
 * Models one square of a grid. It holds a bit set of cell types, an optional reserving object, a
 * list of occupying interactive objects, and enter, leave and trigger events. Neighbor queries
 * turn row and column offsets into lookups on the owning grid, with row + 1 treated as north and
 * col + 1 as east. The type helpers either test raw bits or compare only the structural bits,
 * ignoring the flavor bits. A trigger only reaches its handlers while at least one occupant is
 * present.
 */
using System.Collections.Generic;
using System;
using System.Linq;

using UnityEngine;

public class Cell {
    /// <summary>
    /// Values are single bits so they can be combined, and the last five members are masks built
    /// from the others.
    /// </summary>
    [Flags]
    public enum Type {
        None = 0,
        Wall = 1 << 0,
        Floor = 1 << 1,
        StartingPoint = 1 << 2,
        Reserved = 1 << 3,
        Door = 1 << 4,

        // InteractiveObject bits
        Object = 1 << 7,
        Obstacle = 1 << 8,
        Path = 1 << 10,
        ExitPoint = 1 << 11,
        Blocked = 1 << 13,

        Grass = 1 << 15,
        Water = 1 << 16,
        ShortWall = 1 << 17,
        Corner = 1 << 18,
        Tunnel = 1 << 19,
        Invalid = 1 << 30,

        Boundary = Wall | Door,
        NonWalkable = Wall | Obstacle | ExitPoint | Blocked,
        /// <summary>
        /// Walkable is the complement of NonWalkable, so it sets every other bit.
        /// IsAnyType(Walkable) is true for a cell of Floor | Blocked, while the Walkable property
        /// is false for it.
        /// </summary>
        Walkable = ~NonWalkable,
        Pathable = Floor | Door | Path,
        Flavor = Grass | Water | ShortWall | Corner | Tunnel
    }


    public delegate void CellHandler(Cell cell);

    public delegate bool OnTriggerHandler(GameObject user);

    public event OnTriggerHandler OnTrigger;
    public event CellHandler OnEnter;
    public event CellHandler OnLeave;

    public Room room;

    private Bounds bounds;
    public Bounds Bounds { get { return this.bounds; } }

    private int row;
    public int Row { get { return row; } }

    private int col;
    public int Col { get { return col; } }

    private int tag;
    public int Tag { get { return this.tag; } set { this.tag = value; } }

    private Type type;
    public GameObject gameObject;

    public bool IsAnyType(Type type) { return (this.type & type) != 0; }
    /// <summary>
    /// All requested bits must be set. IsType(Boundary) needs both Wall and Door, and IsType(None)
    /// is true.
    /// </summary>
    public bool IsType(Type type) { return (this.type & type) == type; }
    /// <summary>
    /// Exact match after flavor bits are dropped: a cell of Floor | Grass matches
    /// EqualsType(Floor).
    /// </summary>
    public bool EqualsType(Type type) { return (this.type & ~Type.Flavor) == type; }
    /// <summary>
    /// True when every structural bit lies inside the argument. Floor | Door passes for Pathable
    /// and Floor | Blocked fails. A cell with only flavor bits passes for any argument.
    /// </summary>
    public bool EqualsAnyType(Type type) { return (this.type & ~Type.Flavor & ~type) == 0; }
    public bool EqualsFlavorType(Type type) { return (this.type & Type.Flavor) == type; }
    public bool EqualsAnyFlavorType(Type type) { return (this.type & Type.Flavor & ~type) == 0; }
    public void RaiseType(Type type) { this.type |= type; }
    public void RemoveType(Type type) { this.type &= ~type; }
    /// <summary>
    /// Replaces flavor bits as well, unlike RaiseType and RemoveType, which touch only the given
    /// bits.
    /// </summary>
    public void SetType(Type type) { this.type = type; }

    private GameObject reserver = null;
    public GameObject Reserver { get { return reserver; } }
    private Grid grid;

    /// <summary>
    /// Unit directions in the XZ plane, in the order -Z, +X, +Z, -X.
    /// </summary>
    private static readonly Vector3[] normals = new Vector3[] {
        new Vector3(0, 0, -1),
        new Vector3(1, 0, 0),
        new Vector3(0, 0, 1),
        new Vector3(-1, 0, 0),
    };
    public static Vector3[] Normals {
        get { return normals; }
    }

    public Cell(Grid grid, int row, int col) {
        this.grid = grid;
        this.row = row;
        this.col = col;

        // Bounds is computed once here as a unit cube centred on the cell's world position.
        bounds = new Bounds(grid.CellToWorld(this), Vector3.one);
    }

    public Vector3 ToWorld() {
        return this.grid.CellToWorld(this);
    }

    public Vector3 PivotToWorld() {
        return this.grid.CellPivotToWorld(this);
    }

    /// <summary>
    /// Clears the reservation only when the caller is the current reserver, so one object cannot
    /// release another's claim.
    /// </summary>
    public void Free(GameObject reserver) {
        if (this.reserver == reserver) {
            this.reserver = null;
        }
    }

    /// <summary>
    /// Overwrites any existing reserver without checking it.
    /// </summary>
    public void Reserve(GameObject reserver, uint id) {
        this.reserver = reserver;
    }

    public bool Boundary { get { return (type & Type.Boundary) != 0; } }
    public bool Walkable { get { return (type & Type.NonWalkable) == 0; } }

    public bool Enabled {
        // A cell with no room is never enabled.
        get { return this.room != null && this.room.IsActive; }
    }

    public Transform parent {
        get { return this.room != null ? this.room.gameObject.transform : null; }
    }

    public void SetBlocked(bool blocked) {
        if (blocked) {
            this.RaiseType(Type.Blocked);
        } else {
            this.RemoveType(Type.Blocked);
        }
    }

    /// <summary>
    /// Scans the 3x3 block around the cell, column by column, skipping the cell itself and any
    /// position GetCell returns null for. The result is up to eight cells.
    /// </summary>
    public IEnumerable<Cell> GetNeighbors() {
        for (int i = -1; i <= 1; i++) {
            var col = Col + i;
            for (int j = -1; j <= 1; j++) {
                var row = Row + j;
                var cell = this.grid.GetCell(row, col);
                if (cell != null && cell != this) {
                    yield return cell;
                }
            }
        }
    }

    /// <summary>
    /// Yields the orthogonal cells in the order north, east, south, west, skipping positions that
    /// GetCell returns null for.
    /// </summary>
    public IEnumerable<Cell> GetMajorNeighbors() {
        Cell cell;

        cell = this.grid.GetCell(Row + 1, Col);
        if (cell != null) yield return cell;

        cell = this.grid.GetCell(Row, Col + 1);
        if (cell != null) yield return cell;

        cell = this.grid.GetCell(Row - 1, Col);
        if (cell != null) yield return cell;

        cell = this.grid.GetCell(Row, Col - 1);
        if (cell != null) yield return cell;
    }

    /// <summary>
    /// Only the eight single directions map to a cell. Any other value, such as a combined mask,
    /// returns null.
    /// </summary>
    public Cell GetNeighbor(NeighborMask neighborMask) {
        switch (neighborMask) {
            case NeighborMask.NorthWest:
                return this.grid.GetCell(this.row + 1, this.col - 1);
            case NeighborMask.North:
                return this.grid.GetCell(this.row + 1, this.col);
            case NeighborMask.NorthEast:
                return this.grid.GetCell(this.row + 1, this.col + 1);
            case NeighborMask.West:
                return this.grid.GetCell(this.row, this.col - 1);
            case NeighborMask.East:
                return this.grid.GetCell(this.row, this.col + 1);
            case NeighborMask.SouthWest:
                return this.grid.GetCell(this.row - 1, this.col - 1);
            case NeighborMask.South:
                return this.grid.GetCell(this.row - 1, this.col);
            case NeighborMask.SouthEast:
                return this.grid.GetCell(this.row - 1, this.col + 1);
            default:
                return null;
        }
    }

    /// <summary>
    /// Yields in the order NW, N, NE, W, E, SW, S, SE. Unlike the parameterless overload, it yields
    /// GetCell's result without a null check.
    /// </summary>
    public IEnumerable<Cell> GetNeighbors(NeighborMask neighborMask) {
        if ((neighborMask & NeighborMask.NorthWest) == NeighborMask.NorthWest) {
            yield return this.grid.GetCell(this.row + 1, this.col - 1);
        }
        if ((neighborMask & NeighborMask.North) == NeighborMask.North) {
            yield return this.grid.GetCell(this.row + 1, this.col);
        }
        if ((neighborMask & NeighborMask.NorthEast) == NeighborMask.NorthEast) {
            yield return this.grid.GetCell(this.row + 1, this.col + 1);
        }
        if ((neighborMask & NeighborMask.West) == NeighborMask.West) {
            yield return this.grid.GetCell(this.row, this.col - 1);
        }
        if ((neighborMask & NeighborMask.East) == NeighborMask.East) {
            yield return this.grid.GetCell(this.row, this.col + 1);
        }
        if ((neighborMask & NeighborMask.SouthWest) == NeighborMask.SouthWest) {
            yield return this.grid.GetCell(this.row - 1, this.col - 1);
        }
        if ((neighborMask & NeighborMask.South) == NeighborMask.South) {
            yield return this.grid.GetCell(this.row - 1, this.col);
        }
        if ((neighborMask & NeighborMask.SouthEast) == NeighborMask.SouthEast) {
            yield return this.grid.GetCell(this.row - 1, this.col + 1);
        }
    }

    /// <summary>
    /// For North, the north cell's orthogonal cells are (r+2,c), (r+1,c+1), (r,c) and (r+1,c-1).
    /// Intersecting them with this cell's neighbors leaves NE and NW. For NorthEast the same steps
    /// leave N and E.
    /// </summary>
    public IEnumerable<Cell> GetConeNeighbors(NeighborMask neighborMask) {
        Cell neighbor = this.GetNeighbor(neighborMask);
        // Returns null rather than an empty sequence when there is no cell in that direction.
        if (neighbor == null) return null;

        IEnumerable<Cell> neighbors = neighbor.GetMajorNeighbors();

        return neighbors.Intersect(this.GetNeighbors(NeighborMask.All));
    }

    /// <summary>
    /// With several subscribers, the multicast delegate returns only the last handler's result.
    /// </summary>
    public bool Trigger(GameObject user) {
        if (this.occupants.Count <= 0) return false;

        var activated = false;
        if (this.OnTrigger != null) {
            activated = OnTrigger(user);
        }

        return activated;
    }

    /// <summary>
    /// Fires whether or not the cell has occupants, unlike Trigger.
    /// </summary>
    public void Enter() {
        if (this.OnEnter != null) {
            this.OnEnter(this);
        }
    }

    public void Leave() {
        if (OnLeave != null) {
            this.OnLeave(this);
        }
    }

    public override string ToString() {
        return string.Format("Cell {0},{1}: {2}, occupants: {3}, reserved: {4}, empty: {5}, room: {6}", this.row, this.col, this.type, this.occupants.Count, this.IsReserved, this.IsEmpty, this.room);
    }

    /// <summary>
    /// AddOccupant keeps this list free of duplicates.
    /// </summary>
    private List<InteractiveObject> occupants = new List<InteractiveObject>();

    /// <summary>
    /// A cell counts as empty only with no occupants and no reserver.
    /// </summary>
    public bool IsEmpty { get { return occupants.Count <= 0 && !this.IsReserved; } }
    public bool IsReserved { get { return this.reserver != null; } }

    public void AddOccupant(InteractiveObject interactiveObject) {
        if (occupants.Contains(interactiveObject)) return;

        occupants.Add(interactiveObject);
    }

    public void RemoveOccupant(InteractiveObject interactiveObject) {
        occupants.Remove(interactiveObject);
    }

    public bool IsOccupant(InteractiveObject interactiveObject) {
        return occupants.Contains(interactiveObject);
    }

    /// <summary>
    /// Returns the internal list rather than a copy. Adding or removing occupants while a caller
    /// enumerates it throws.
    /// </summary>
    public IEnumerable<InteractiveObject> GetOccupants() {
        return occupants;
    }

    /// <summary>
    /// Returns the first occupant carrying component T, or default(T) when none does, which is null
    /// for reference types.
    /// </summary>
    public T GetOccupantOfType<T>() {
        foreach (var i in this.occupants) {
            if (i != null && i.GetComponent<T>() != null) {
                return i.GetComponent<T>();
            }
        }
        return default(T);
    }

    public bool UseItemInCell(InteractiveObject interactiveObject) {
        var used = false;
        // Iterate backwards in case a item is destroyed on use (i.e. Key)
        for (int i = occupants.Count - 1; i >= 0; i--) {
            // The call sits before the || so every occupant gets UseWithItem even after one has
            // already reported use.
            used = occupants[i].UseWithItem(interactiveObject) || used;
        }

        return used;
    }

    public static bool IsNullOrEmpty(Cell cell) {
        return cell == null || cell.IsEmpty;
    }

    /// <summary>
    /// Any-bit test that tolerates null, unlike the instance IsType, which needs all bits.
    /// </summary>
    public static bool IsType(Cell cell, Type type) {
        return cell != null && cell.IsAnyType(type);
    }

    /// <summary>
    /// Squared distance in grid steps: cells (0,0) and (3,4) give 9 + 16 = 25. Both arguments must
    /// be non-null.
    /// </summary>
    public static float SqrMagnitude(Cell a, Cell b) {
        return (a.Row - b.Row) * (a.Row - b.Row) + (a.Col - b.Col) * (a.Col - b.Col);
    }
}
