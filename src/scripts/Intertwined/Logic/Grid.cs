/*
 * Keeps a dungeon's cells in a [row, col] array, mapping world x to column and world z to row, and
 * answers lookups that return null off the grid or on empty slots unless clamped. The array is
 * filled either by FromData, which turns generator rectangles and tunnel paths into rooms, doors,
 * floors and walls, or by FromRandom, which carves a maze using the frontier and visited fields
 * through Visit and CarvePathToNeighbors. The static sampling, region and line queries read
 * Dungeon.active.grid rather than an instance, while the BFS, flood fill and neighbour picks walk
 * Cell neighbour links. Most static queries return HashSets, so cells reached twice through
 * truncated coordinates or mirrored points appear once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using Extensions;

/// <summary>
/// The array stays null until FromData or FromRandom assigns it, so Width, Height and every lookup
/// need one of those to run first.
/// </summary>
public class Grid
{
    /// <summary>
    /// Indexed [row, col]; slots where no cell was generated stay null, and lookups return them
    /// just like off-grid positions.
    /// </summary>
    private Cell[,] grid = null;

    /// <summary>
    /// Cells FromRandom can still carve from: Visit appends and FromRandom removes dead ends, so
    /// the list is empty when FromRandom returns.
    /// </summary>
    private List<Cell> frontier = new List<Cell>();

    /// <summary>
    /// Cells already carved by Visit; it is never cleared, so it keeps cells from any earlier
    /// FromRandom call on this instance.
    /// </summary>
    private HashSet<Cell> visited = new HashSet<Cell>();

    public Grid() { }

    /// <summary>
    /// Dimension 1 is columns and dimension 0 is rows, matching the [row, col] indexing.
    /// </summary>
    public int      Width   { get { return this.grid.GetLength(1); } }

    public int      Height  { get { return this.grid.GetLength(0); } }

    /// <summary>
    /// Size packs Width into x and Height into y.
    /// </summary>
    public Vector2  Size    { get { return new Vector2(this.Width, this.Height); } }

    /// <summary>
    /// Returns null both for indices outside the array and for in-range slots that hold no cell, so
    /// callers must null-check either way.
    /// </summary>
    public Cell GetCell(int row, int col)
    {
        if (row < 0 || row >= this.Height) { return null; }

        if (col < 0 || col >= this.Width) { return null; }

        return this.grid[row, col];
    }

    /// <summary>
    /// With clamp set, out-of-range indices are pulled to the nearest edge: on a grid 10 rows high
    /// and 8 columns wide, (-3, 12) becomes (0, 7). The clamped slot can still be null if FromData
    /// left it empty.
    /// </summary>
    public Cell GetCell(int row, int col, bool clamp)
    {
        if (!clamp)
            return GetCell(row, col);

        if (row < 0)
            row = 0;
        else if (row >= Height)
            row = Height - 1;

        if (col < 0)
            col = 0;
        else if (col >= Width)
            col = Width - 1;

        return grid[row, col];
    }

    /// <summary>
    /// Column comes from x and row from z; the int cast truncates toward zero, so z = 2.9 gives row
    /// 2, while z = -0.5 gives row 0 rather than an off-grid row.
    /// </summary>
    public Cell WorldToCell(float x, float z)
    {
        int row = (int)z;
        int col = (int)x;

        return this.GetCell(row, col);
    }

    /// <summary>
    /// Same mapping as the float overload; y is ignored.
    /// </summary>
    public Cell WorldToCell(Vector3 worldPosition)
    {
        int row = (int)worldPosition.z;
        int col = (int)worldPosition.x;
        
        return this.GetCell(row, col);
    }

    /// <summary>
    /// Clamping happens after truncation, so any position off the map resolves to an edge cell
    /// instead of null.
    /// </summary>
    public Cell WorldToCell(Vector3 worldPosition, bool clamp)
    {
        if (!clamp)
            return WorldToCell(worldPosition);
        
        int row = (int)worldPosition.z;
        int col = (int)worldPosition.x;

        return GetCell(row, col, true);
    }

    /// <summary>
    /// Null when the position is off the grid or on an empty slot, and also when the cell has no
    /// room assigned.
    /// </summary>
    public Room WorldToRoom(float x, float z)
    {
        Cell cell = WorldToCell(x, z);
        return (cell == null) ? null : cell.room;
    }

    public Room WorldToRoom(Vector3 worldPosition)
    {
        Cell cell = WorldToCell(worldPosition);
        return (cell == null) ? null : cell.room;
    }

    /// <summary>
    /// Cell centre: adds half a unit to the column (x) and the row (z), so row 3, col 5 gives (5.5,
    /// 0, 3.5).
    /// </summary>
    public Vector3 CellToWorld(Cell cell) => new Vector3(cell.Col + 0.5f, 0f, cell.Row + 0.5f);

    /// <summary>
    /// The cell's lower corner, which WorldToCell maps back to the same cell.
    /// </summary>
    public Vector3 CellPivotToWorld(Cell cell) => new Vector3(cell.Col, 0.0f, cell.Row);

    /// <summary>
    /// Lifts a 2D point onto the ground plane, putting its y into world z.
    /// </summary>
    public Vector3 ToWorld(float x, float y) => new Vector3(x, 0, y);

    /// <summary>
    /// Samples up to 100 random points in a disc around position and returns the first walkable
    /// cell hit, or null after logging a warning.
    /// </summary>
    public static Cell GetRandomCellInVision(Vector3 position, float radius)
    {
        for (int i = 0; i < 100; i++)   // Not an infinite loop
        {
            float theta = UnityEngine.Random.Range(0.0f, 2 * Mathf.PI);

            float distanceFactor = UnityEngine.Random.Range(0.0f, 1.0f);

            // An attempt to triangulate the distribution of cells. Yields better results.
            distanceFactor = -Mathf.Pow(2.0f, -10.0f * distanceFactor) + 1.0f;

            // The remap 1 - 2^(-10u) bends u toward 1: u = 0.1 gives 0.5, and the sqrt then places
            // the point at about 0.71 of the radius, further out than a plain sqrt(u) spread; u =
            // 1 gives just under 1.
            float r = Mathf.Sqrt(distanceFactor) * radius;

            float circleX = r * Mathf.Cos(theta);
            float circleZ = r * Mathf.Sin(theta);

            // Points landing off the grid or on empty slots give null and only use up an attempt.
            Cell c = Dungeon.active.grid.WorldToCell(position + new Vector3(circleX, 0.0f, circleZ));
            if (c != null && c.Walkable) { return c; }
        }
        
        Debug.LogWarning("Did not find any cells in vision!");

        return null;
    }

    /// <summary>
    /// Collects cells with |dx| + |dz| &lt;= radius of position that pass IsAnyType(typeMask);
    /// radius 0 checks only the cell under position, and a negative radius returns an empty set.
    /// </summary>
    public static ICollection<Cell> GetCellsInsideManhattanDistance(Vector3 position, int radius, Cell.Type typeMask)
    {
        HashSet<Cell> cells = new HashSet<Cell>();
        Cell cell = null;
        for (int dirX = -radius; dirX <= radius; dirX++)
        {
            for (int dirZ = -radius; dirZ <= radius; dirZ++)
            {
                int dist = Mathf.Abs(dirX) + Mathf.Abs(dirZ);
                if (dist <= radius)
                {
                    // dirZ feeds x and dirX feeds z, which gives the same diamond because it is
                    // symmetric. The set absorbs repeats: with position.x = 0.5, offsets -1 and 0
                    // both truncate to column 0.
                    cell = Dungeon.active.grid.WorldToCell(position + new Vector3(dirZ, 0.0f, dirX));
                    if (cell != null && cell.IsAnyType(typeMask))
                        cells.Add(cell);
                }
            }
        }

        return cells;
    }

    /// <summary>
    /// Same scan as the Manhattan version but over the full (2r+1) by (2r+1) square, so radius 2
    /// makes 25 probes.
    /// </summary>
    public static ICollection<Cell> GetCellsInsideSquareDistance(Vector3 position, int radius, Cell.Type typeMask, bool exactMask = true)
    {
        HashSet<Cell> cells = new HashSet<Cell>();
        Cell cell = null;
        for (int dirX = -radius; dirX <= radius; dirX++)
        {
            for (int dirZ = -radius; dirZ <= radius; dirZ++)
            {
                cell = Dungeon.active.grid.WorldToCell(position + new Vector3(dirZ, 0.0f, dirX));

                if (cell != null)
                {
                    // exactMask selects the IsType test, otherwise IsAnyType is used; cells that
                    // fail the chosen test are dropped.
                    if (exactMask && cell.IsType(typeMask))
                        cells.Add(cell);
                    else if (!exactMask && cell.IsAnyType(typeMask))
                        cells.Add(cell);
                }
            }
        }

        return cells;
    }

    /// <summary>
    /// Traces only the outline of a circle of the given radius around the floored position with the
    /// integer midpoint circle method; each step finds one point in one octant and mirrors it into
    /// all eight.
    /// </summary>
    public static HashSet<Cell> GetCellsInVisionEdge(Vector3 position, int radius, Cell.Type typeMask)
    {
        HashSet<Cell> cells = new HashSet<Cell>();

        Cell cell = null;

        // Cast current position to a cell
        int col = Mathf.FloorToInt(position.x);
        int row = Mathf.FloorToInt(position.z);

        // Get original radius value
        int origRadius = radius;
        // origRadius and origCellX are the current octant point's x and y offsets; the loop ends
        // once y passes x, where the octant meets the diagonal.
        int origCellX  = 0;

        // Interpolation value
        int decision = 1 - origRadius;

        while (origRadius >= origCellX)
        {
            // 1. 2. 3. 4.
            cell = Dungeon.active.grid.WorldToCell(origRadius + col, origCellX + row);
            // Cell.IsType(cell, typeMask) receives the raw lookup, which is null off the grid.
            if (Cell.IsType(cell, typeMask))
                cells.Add(cell);

            cell = Dungeon.active.grid.WorldToCell(origCellX + col, origRadius + row);
            if (Cell.IsType(cell, typeMask))
                cells.Add(cell);
            // 5. 6. 7. 8.
            cell = Dungeon.active.grid.WorldToCell(-origRadius + col, origCellX + row);
            if (Cell.IsType(cell, typeMask))
                cells.Add(cell);

            cell = Dungeon.active.grid.WorldToCell(-origCellX + col, origRadius + row);
            if (Cell.IsType(cell, typeMask))
                cells.Add(cell);
            // 9. 10. 11. 12.
            cell = Dungeon.active.grid.WorldToCell(-origRadius + col, -origCellX + row);
            if (Cell.IsType(cell, typeMask))
                cells.Add(cell);

            cell = Dungeon.active.grid.WorldToCell(-origCellX + col, -origRadius + row);
            if (Cell.IsType(cell, typeMask))
                cells.Add(cell);

            cell = Dungeon.active.grid.WorldToCell(origRadius + col, -origCellX + row);
            if (Cell.IsType(cell, typeMask))
                cells.Add(cell);

            cell = Dungeon.active.grid.WorldToCell(origCellX + col, -origRadius + row);
            if (Cell.IsType(cell, typeMask))
                cells.Add(cell);

            // Loop calculations
            origCellX++;

            // decision tracks which side of the true circle the next midpoint falls on. Radius 1:
            // the first pass adds the four orthogonal neighbours (mirrored points coincide and the
            // set drops the repeats), then y becomes 1, decision 0 is not negative, so x drops to
            // 0 and the loop stops.
            if (decision < 0)
            {
                decision += 2 * origCellX + 1;
            }
            else
            {
                origRadius--;
                decision += 2 * (origCellX - origRadius + 1);
            }
        }

        return cells;
    }

    /// <summary>
    /// Returns the cells a straight line from one cell to another crosses, both ends included;
    /// where the line steps diagonally it also adds the side cell it clips, or both side cells when
    /// it passes exactly through a corner.
    /// </summary>
    public static HashSet<Cell> GetCellsLine(Cell from, Cell to)
    {
        HashSet<Cell> cells = new HashSet<Cell>();

        // Cast current position to a cell
        int col = Mathf.FloorToInt(from.Row);
        // Here col holds the row index and row holds the column index, matching the GetCell(col,
        // row) calls below; di is the column span and dj the row span.
        int row = Mathf.FloorToInt(from.Col);

        // Difference
        int di = Mathf.FloorToInt(to.Col - from.Col);
        int dj = Mathf.FloorToInt(to.Row - from.Row);

        // When from equals to, di and dj are 0, both loops run zero times, and the result is just
        // that one cell.
        cells.Add(from);

        // Dj and Dk are the unit steps for the row and the column, taken from the span signs
        // before the spans are made non-negative.
        int Dj, Dk, flip, i, j;
        // Determining correct directions
        if (dj < 0)
        {
            Dj = -1;
            dj = -dj;
        }
        else
        {
            Dj = +1;
        }

        if (di < 0)
        {
            Dk = -1;
            di = -di;
        }
        else
        {
            Dk = +1;
        }

        // Doubling values to save performance
        i = 2 * dj;
        // The error terms are kept doubled so the half-step threshold stays an integer.
        j = 2 * di;

        // Determining parallel direction
        if (j >= i)
        {
            // The column span dominates, so there is one step per column and the row advances when
            // the error passes 2*di; flip keeps the previous error to decide which side cell the
            // diagonal clipped. From (0,0) to row 1, col 2: step one brings j to 4, which is not
            // above 4, and adds (0,1); step two brings j to 6, moves to row 1 with j = 2, and
            // because 2 + 4 > 4 it adds (1,1) and then (1,2).
            flip = j = di;

            for (int _y = 0; _y < di; _y++)
            {
                // Square Root of Two counts as two
                row += Dk;
                j += i;

                if (j > di * 2) // Updated values are beyond the boundries
                {
                    col += Dj;
                    j -= di * 2;

                    // Sub comparison line by line
                    if (j + flip < di * 2)
                        cells.Add(Dungeon.active.grid.GetCell(col - Dj, row));
                    else if (j + flip > di * 2)
                        cells.Add(Dungeon.active.grid.GetCell(col, row - Dk));
                    else
                    {
                        // Equal error sums mean the line passes exactly through the corner, so
                        // both side cells are added.
                        cells.Add(Dungeon.active.grid.GetCell(col - Dj, row));
                        cells.Add(Dungeon.active.grid.GetCell(col, row - Dk));
                    }
                }

                cells.Add(Dungeon.active.grid.GetCell(col, row));
                flip = j;
            }
        }
        else
        {
            // The row span dominates: the same scheme with the roles of rows and columns swapped.
            flip = j = dj;

            for (int _x = 0; _x < dj; _x++)
            {
                // Square Root of Two counts as two
                col += Dj;
                j += di * 2;

                if (j > dj * 2) // Updated values are beyond the boundries
                {
                    row += Dk;
                    j -= dj * 2;

                    // Sub comparison line by line
                    if (j + flip < dj * 2)
                        cells.Add(Dungeon.active.grid.GetCell(col, row - Dk));
                    else if (j + flip > dj * 2)
                        cells.Add(Dungeon.active.grid.GetCell(col - Dj, row));
                    else
                    {
                        cells.Add(Dungeon.active.grid.GetCell(col, row - Dk));
                        cells.Add(Dungeon.active.grid.GetCell(col - Dj, row));
                    }
                }

                cells.Add(Dungeon.active.grid.GetCell(col, row));
                flip = j;
            }
        }

        cells.Add(to);

        return cells;
    }

    // BFS marking N nearest cells
    public static HashSet<Cell> GetNNearestCells(Cell v, int N, System.Predicate<Cell> predicate)
    {
        // processed marks every cell ever queued so none is queued twice, and visited holds the
        // cells dequeued so far, which is the result. The start cell counts even if predicate
        // rejects it, and only neighbours that pass predicate are explored.
        Queue<Cell> q = new Queue<Cell>(N);
        HashSet<Cell> processed = new HashSet<Cell>();
        HashSet<Cell> visited = new HashSet<Cell>();

        q.Enqueue(v);
        processed.Add(v);

        while (q.Count > 0)
        {
            Cell current = q.Dequeue();
            visited.Add(current);

            // Stops as soon as N cells have been dequeued, so N <= 1 returns only v; when fewer
            // than N cells are reachable, all of them are returned.
            if (visited.Count >= N)
            {
                return visited;
            }

            IEnumerable<Cell> neighbors = current.GetNeighbors(NeighborMask.All);
            foreach(Cell c in neighbors)
            {
                if (!predicate(c))
                {
                    continue;
                }

                if (!processed.Contains(c))
                {
                    processed.Add(c);
                    q.Enqueue(c); 
                }
            }
        }

        return visited;
    }

    /// <summary>
    /// Fills a disc with horizontal spans: each pass adds the rows at ±z spanning x columns each
    /// way and the rows at ±x spanning z columns each way, then moves the circle's edge. Radius 2
    /// gives rows of 5 cells at offsets 0 and ±1 and rows of 3 at ±2, 21 cells in all; radius 0
    /// gives only the centre.
    /// </summary>
    public static HashSet<Cell> GetCellsInRadius(Vector3 position, int radius, System.Predicate<Cell> predicate)
    {
        HashSet<Cell> s = new HashSet<Cell>();

        // P. 1
        int x = radius;
        int z = 0;
        // interpolant starts at 1 - 2r, g accumulates the odd steps from j as z grows, and x
        // shrinks when 2g + interpolant turns positive.
        int interpolant = 1 - (radius << 1);
        int j = 0;
        int g = 0;

        Cell v = null;

        while (x >= z)
        {
            // P. 2
            for (int i = -x; i <= x; ++i)
            {
                // Offsets are whole units from position; the set removes the repeats at z = 0 and
                // where the two span families overlap.
                v = Dungeon.active.grid.WorldToCell(position + new Vector3(i, 0, z));
                if (v != null && predicate(v)) s.Add(v);

                v = Dungeon.active.grid.WorldToCell(position + new Vector3(i, 0, -z));
                if (v != null && predicate(v)) s.Add(v);
            }

            // P. 3
            for (int i = -z; i <= z; ++i)
            {
                v = Dungeon.active.grid.WorldToCell(position + new Vector3(i, 0, x));
                if (v != null && predicate(v)) s.Add(v);

                v = Dungeon.active.grid.WorldToCell(position + new Vector3(i, 0, -x));
                if (v != null && predicate(v)) s.Add(v);
            }

            z++;
            g += j;
            j += 2;

            // Radius 2: when z reaches 1, g is 0 and -3 is not positive; when z reaches 2, g is 2
            // and 4 - 3 > 0, so x drops to 1 and the loop ends because 1 < 2.
            if ((g << 1) + interpolant > 0)
            {
                x--;
                g += interpolant;
                interpolant += 2;
            }
        }

        return s;
    }

    /// <summary>
    /// A disc of cells matching any bit of typeMask; only non-null cells reach the predicate.
    /// </summary>
    public static ICollection<Cell> GetCellsInVisionRadius(Vector3 position, int radius, Cell.Type typeMask) 
        => GetCellsInRadius(position, radius, c => c.IsAnyType(typeMask));

    /// <summary>
    /// Scanline flood fill from start across non-Boundary cells linked west, east, north and south,
    /// limited to cells when that collection is not null.
    /// </summary>
    public static ICollection<Cell> FloodFill(ICollection<Cell> cells, Cell start)
    {
        HashSet<Cell> filled = new HashSet<Cell>();

        Cell first  = null;
        Cell last   = null;
        Cell neighbor = null;

        Queue<Cell> q = new Queue<Cell>();

        // A Boundary start, or a start outside cells, returns an empty set after a warning.
        if (start.Boundary || cells != null && !cells.Contains(start))
        {
            Debug.LogWarning("Cells does not contain start position");
            return filled;
        }

        q.Enqueue(start);

        while (q.Count > 0)
        {
            // Each dequeued cell is widened to the full horizontal run it sits in: first walks
            // west and last walks east while the neighbour exists, is not Boundary and is allowed.
            first = last = q.Dequeue();

            // Does the west of the current cell belongs to valid space? Run the loop
            while (true)
            {
                // Prepare west cell
                neighbor = first.GetNeighbor(NeighborMask.West);

                // Invalid cell for filling, quit
                if (neighbor == null || neighbor.Boundary || cells != null && !cells.Contains(neighbor))
                    break;

                first = neighbor;   // Current cell becomes a west cell data
            }

            // Does the east of the current cell belongs to valid space? Run the loop
            while (true)
            {
                // Prepare east cell
                neighbor = last.GetNeighbor(NeighborMask.East);

                // Invalid cell for filling, quit
                if (neighbor == null || neighbor.Boundary || cells != null && !cells.Contains(neighbor))
                    break;

                last = neighbor; // Current cell becomes an east cell data
            }

            // (first) represents the most west grid cell and (last) represents the most east grid cell  in the current odd parity

            // Find cells about a current lawn in terms of first and last cells (a)bove or (o)ver and (b)elow or (u)nder
            for (Cell iter = first; iter != null; iter = iter.GetNeighbor(NeighborMask.East))
            {
                // Every cell of the run is filled and its north and south neighbours are queued
                // unless already filled. A cell can be queued more than once before its run is
                // filled, and re-scanning that run only re-adds cells already in the set.
                filled.Add(iter); // a current cell is being added

                // A request for pushing an (o)ver grid if it exists
                neighbor = iter.GetNeighbor(NeighborMask.North);

                if (neighbor != null && !neighbor.Boundary && !filled.Contains(neighbor))
                {
                    if (cells == null || cells.Contains(neighbor))
                        q.Enqueue(neighbor);
                }

                // A request for pushing an (u)nder grid if it exists
                neighbor = iter.GetNeighbor(NeighborMask.South);

                if (neighbor != null && !neighbor.Boundary && !filled.Contains(neighbor)) 
                {
                    if (cells == null || cells.Contains(neighbor))
                        q.Enqueue(neighbor);
                }

                // The walk ends at last, the run's east end found above.
                if (iter == last)
                    break;
            }
        }

        return filled;
    }

    /// <summary>
    /// Among target's neighbours, skipping unwalkable ones when walkable is set and non-empty ones
    /// when empty is set, returns the one whose ToWorld point is nearest start by squared distance;
    /// ties keep the earlier neighbour, and null comes back when none qualify.
    /// </summary>
    public static Cell GetNearestNeighbourCell(Cell target, Vector3 start, bool walkable = true, bool empty = false)
    {
        Cell nearest = null;

        float minSqrDist = 0.0f;
        float dist = -999.0f;
        foreach (Cell c in target.GetNeighbors(NeighborMask.All)) 
        {
            // Skip if a neighbor is not walkable
            if (walkable && !c.Walkable)
                continue;

            // Skip if a neighbor does not belong to an empty space
            if (empty && !c.IsEmpty)
                continue;

            // The first qualifying neighbour seeds the minimum; later ones replace it only when
            // strictly closer.
            if (nearest == null)
            {
                nearest = c;

                Vector3 direction = start - c.ToWorld();
                minSqrDist = Mathf.Abs(direction.sqrMagnitude);
            }
            else
            {
                dist = Mathf.Abs((start - c.ToWorld()).sqrMagnitude);
                if (dist < minSqrDist)
                {
                    nearest = c;
                    minSqrDist = dist;
                }
            }
        }

        return nearest;
    }

    // Get opposite cell of start cell's position to target cell's position at distance
    public static Cell GetOppositeCell(Vector3 source, Vector3 target, float distance)
    {
        // Projects from source through target and returns the cell distance units beyond target on
        // the far side: source (0,0,0), target (2,0,0) and distance 3 give (5,0,0), the cell at
        // row 0, col 5.
        Vector3 direction = target - source;
        float magnitude = direction.magnitude;

        // Invalid magnitude values
        if (Mathf.Abs(magnitude) < float.Epsilon)
            return null;

        // Points closer together than float.Epsilon give no direction and return null above; here
        // the direction is rescaled to length distance.
        direction *= (distance / magnitude);

        return Dungeon.active.grid.WorldToCell(target + direction);
    }

    /// <summary>
    /// Picks a random cell that passes predicate and whose neighbours all pass it too, or null when
    /// no cell does.
    /// </summary>
    public static Cell GetCellWithNeighbours(IEnumerable<Cell> cells, System.Predicate<Cell> predicate)
    {
        IEnumerable<Cell> valid = cells.Where
        (
            c =>
            {
                if (!predicate(c))
                    return false;

                bool allValid = true;
                foreach (Cell n in c.GetNeighbors(NeighborMask.All))
                {
                    if (!predicate(n))
                        allValid = false;
                    if (!allValid) break;
                }

                return allValid;
            }
        );

        // valid is a deferred query, so Count() runs the predicate over every candidate and its
        // neighbours before a cell is picked.
        return (valid.Count() > 0) ? valid.TakeOneRandom() : null;
    }

    /// <summary>
    /// Builds the grid from generator output in stages: room rectangles, tunnel splitting at rooms
    /// passed through, merging of tunnels that share open ground, tunnel rooms with doors and
    /// walls, then short walls beside doors. Returns false after logging an error when a door has
    /// no empty side or a tunnel room ends up with no floor.
    /// </summary>
    public bool FromData(DungeonGenerator.GOData genData)
    {
        Recti map = genData.map;

        // Sized to the map bounds; every generator coordinate is shifted by -map.xMin and
        // -map.yMin to index it.
        grid = new Cell[map.height, map.width];

        genData.rooms = new List<Room>();

        int roomCount = 0;
        foreach (DungeonGenerator.ComplexRect r in genData.rects)
        {
            Room room = new Room();
            // Shift changes the rect held in genData, so its coordinates stay grid-local
            // afterwards.
            r.Shift(-map.xMin, -map.yMin);
            room.rect = r.bounds;
            room.featureData = r.featureData;
            room.id = roomCount++;
            // The interior starts one cell in from every edge; IsInside drops points outside the
            // rect's shape.
            for (int y = r.bounds.yMin + 1; y < r.bounds.yMax - 1; y++)
            {
                int cy = y;
                for (int x = r.bounds.xMin + 1; x < r.bounds.xMax - 1; x++)
                {
                    int cx = x;
                    if (!r.IsInside(x, y))
                        continue;
                    grid[cy, cx] = new Cell(this, cy, cx);
                    Cell c = grid[cy, cx];
                    c.SetType(Cell.Type.Floor);
                    room.floors.Add(c);
                    c.room = room;
                }
            }

            // Boundary points overwrite whatever cell is already in the slot with a new Wall cell
            // owned by this room.
            foreach (MathUtils.Pointi p in r.GetBoundary())
            {
                int cy = p.y;
                int cx = p.x;
                grid[cy, cx] = new Cell(this, cy, cx);
                Cell c = grid[cy, cx];
                c.room = room;
                c.SetType(Cell.Type.Wall);
                room.walls.Add(c);

                // The bottom edge (y == yMin) except its left corner, and the right edge (x ==
                // xMax - 1) except its top corner, also get ShortWall.
                if (p.y == r.bounds.yMin && p.x > r.bounds.xMin)
                    c.RaiseType(Cell.Type.ShortWall);
                else if (p.x == r.bounds.xMax - 1 && p.y < r.bounds.yMax - 1)
                    c.RaiseType(Cell.Type.ShortWall);
            }
            // The centre is the median floor in row-then-column order: a 3x3 floor at rows and
            // columns 1 to 3 skips 4 cells and takes (2, 2).
            room.center = room.floors.OrderBy(c => c.Row).ThenBy(c => c.Col).Skip(room.floors.Count / 2).First();
            genData.rooms.Add(room);
        }

        // Splits each tunnel at the rooms it passes through between its first and last room. The
        // bound re-reads paths.Count, so tunnels appended here are split in turn.
        for (int i = 0; i < genData.paths.Count; i++)
        {
            Tunnel tunnel = genData.paths[i];
            int length = tunnel.coords.Count;
            // cells is a deferred projection over tunnel.coords, so after a split below it sees
            // only the shortened coords.
            IEnumerable<Cell> cells = tunnel.coords.Select(c => grid[c.y - map.yMin, c.x - map.xMin]);
            // Rooms in order of first contact; null slots, which are open ground, are skipped.
            List<Room> visitedRooms = cells.Where(c => c != null).Select(c => c.room).Distinct().ToList();
            int visitedCount = visitedRooms.Count();
            // Only rooms strictly between the first and the last are split points.
            for (int j=1; j<visitedCount - 1;j++)
            {
                Room room = visitedRooms.ElementAt(j);
                int start   = -1;
                int end     = -1;
                // start counts the SkipWhile calls and ends at the index of the room's first cell;
                // end counts the TakeWhile calls and ends near the run's length. When the room no
                // longer lies in the shortened coords, Count() is 0 and nothing is split.
                if (cells.SkipWhile(c => start++ < length && (c == null || c.room != room)).TakeWhile(c => end++ < length && c != null && c.room == room).Count() > 0)
                {
                    // Operator precedence makes this start + (end / 2), half the run past its
                    // start: a run from index 4 with end 6 gives mid 7. The tail from mid becomes
                    // a new tunnel and is cut from this one.
                    int mid = start + end / 2;
                    genData.paths.Add(new Tunnel { coords = tunnel.coords.GetRange(mid, tunnel.coords.Count - mid) });
                    tunnel.coords.RemoveRange(mid, tunnel.coords.Count - mid);
                }
            }
        }

        // Merges tunnels that share any coordinate holding no cell, meaning open ground outside
        // rooms.
        int pathCount = genData.paths.Count;
        for (int i = 0; i < pathCount; i++)
        {
            Tunnel t1 = genData.paths[i];
            bool stepDown = false;
            // j runs downward so RemoveAt(j) never shifts an unchecked index; pathCount follows
            // the shrinking list.
            for (int j = pathCount - 1; j >= i + 1; j--)
            {
                Tunnel t2 = genData.paths[j];
                bool connected = t1.coords.Where(c => grid[c.y - map.yMin, c.x - map.xMin] == null).Intersect(t2.coords.Where(c => grid[c.y - map.yMin, c.x - map.xMin] == null)).Any();
                if (connected)
                {
                    // Union joins the two lists and drops repeated coordinates, so the merged
                    // tunnel can now touch tunnels it did not touch before.
                    t1.coords = t1.coords.Union(t2.coords).ToList();
                    genData.paths.RemoveAt(j);
                    pathCount--;
                }
                stepDown = connected ? true : stepDown;
            }
            // After any merge, i-- repeats the pass for the same tunnel against the rest using its
            // grown coords.
            if (stepDown)
            {
                i--;
            }
        }

        // Each remaining tunnel becomes its own tunnel room with the next id.
        foreach (Tunnel t in genData.paths)
        {
            Room room = new Room();
            room.id = roomCount++;
            // The rect starts from int extremes and is grown with Min/Max over the tunnel's cells
            // below.
            room.rect = new Recti(int.MaxValue, int.MinValue, int.MaxValue, int.MinValue);
            room.tunnel = true;
            // Tunnel points on Boundary-type cells of non-tunnel rooms become doors; the query is
            // deferred and runs inside the foreach.
            IEnumerable<Cell> neighborDoors = t.coords.Select(p => 
            {
                int row = p.y - map.yMin;
                int col = p.x - map.xMin;
                return grid[row, col];
            }).Where(cell => cell != null && cell.room != null && !cell.room.tunnel && cell.IsAnyType(Cell.Type.Boundary));
            foreach (Cell neighborDoor in neighborDoors)
            {
                // The door moves from the room's walls to its doors.
                neighborDoor.room.walls.Remove(neighborDoor);
                neighborDoor.room.doors.Add(neighborDoor);
                neighborDoor.SetType(Cell.Type.Door);
                
                int r = neighborDoor.Row;
                int c = neighborDoor.Col;

                // Each orthogonal slot with no cell gets a new cell; when there are several, the
                // last one created in the order row-1, row+1, col-1, col+1 is typed Door. A door
                // with no empty side fails the whole build.
                Cell outerDoor = null;
                if (grid[r - 1, c] == null)
                {
                    grid[r - 1, c] = new Cell(this, r - 1, c);
                    outerDoor = grid[r - 1, c];
                }

                if (grid[r + 1, c] == null)
                {
                    grid[r + 1, c] = new Cell(this, r + 1, c);
                    outerDoor = grid[r + 1, c];
                }

                if (grid[r, c - 1] == null)
                {
                    grid[r, c - 1] = new Cell(this, r, c - 1);
                    outerDoor = grid[r, c - 1];
                }

                if (grid[r, c + 1] == null)
                {
                    grid[r, c + 1] = new Cell(this, r, c + 1);
                    outerDoor = grid[r, c + 1];
                }

                if (outerDoor == null)
                {
                    Debug.LogError("Could not a cell for a neighbor door!");
                    return false;
                }
                outerDoor.SetType(Cell.Type.Door);
            }

            // Claims the tunnel's path: existing floors gain Path, existing cells with no room
            // join this room, and empty slots become new Floor|Path tunnel cells; each claimed
            // cell widens the rect.
            for (int i = 0; i < t.coords.Count; i++)
            {
                int row = t.coords[i].y - map.yMin;
                int col = t.coords[i].x - map.xMin;

                Cell c = grid[row, col];

                if (c != null) // Cell already exists
                {
                    if (c.EqualsType(Cell.Type.Floor)) c.RaiseType(Cell.Type.Path);
                    if (c.room == null) // unassigned nonhallway
                    {
                        c.room = room;
                        room.rect.xMin = Mathf.Min(room.rect.xMin, col);
                        room.rect.xMax = Mathf.Max(room.rect.xMax, col + 1);
                        room.rect.yMin = Mathf.Min(room.rect.yMin, row);
                        room.rect.yMax = Mathf.Max(room.rect.yMax, row + 1);
                        if (c.EqualsType(Cell.Type.Door)) room.doors.Add(c);
                    }
                }
                else
                {
                    room.rect.xMin = Mathf.Min(room.rect.xMin, col);
                    room.rect.xMax = Mathf.Max(room.rect.xMax, col + 1);
                    room.rect.yMin = Mathf.Min(room.rect.yMin, row);
                    room.rect.yMax = Mathf.Max(room.rect.yMax, row + 1);

                    grid[row, col] = new Cell(this, row, col);
                    c = grid[row, col];
                    c.SetType(Cell.Type.Floor | Cell.Type.Path);
                    c.room = room;
                    room.floors.Add(c);
                    if (room.tunnel)
                    {
                        c.RaiseType(Cell.Type.Tunnel);
                    }
                }
            }

            room.rect.expand(1);

            // Every empty slot in the 3x3 block around each tunnel point becomes a Wall|ShortWall
            // cell of this room, so walls appear only where no cell stands yet.
            for (int i = 0; i < t.coords.Count; i++)
            {
                int row = t.coords[i].y - map.yMin;
                int col = t.coords[i].x - map.xMin;

                for (int r = row - 1; r <= row + 1; r++)
                {
                    for (int c = col - 1; c <= col + 1; c++)
                    {
                        if (grid[r, c] != null)
                            continue;
                        grid[r, c] = new Cell(this, r, c);
                        Cell wc = grid[r, c];
                        wc.SetType(Cell.Type.Wall | Cell.Type.ShortWall);
                        wc.room = room;
                        wc.room.walls.Add(wc);
                        if (room.tunnel)
                        {
                            wc.RaiseType(Cell.Type.Tunnel);
                        }
                    }
                }
            }

            // A tunnel room that gained no floor cells aborts the build with an error.
            if (room.floors.Count > 0)
            {
                room.center = room.floors.OrderBy(c => c.Row).ThenBy(c => c.Col).Skip(room.floors.Count / 2).First();
                genData.rooms.Add(room);
            }
            else
            {
                Debug.LogError("Degenerate room found (" + room.id + ")");
                return false;
            }
        }

        // Runs last, once every door exists: for non-tunnel rooms, a Wall east or south of each
        // door is raised to ShortWall.
        foreach (Room r in genData.rooms)
        {
            if (r.tunnel)
            {
                continue;
            }
            foreach (Cell door in r.doors)
            {
                Cell adjScreen = door.GetNeighbor(NeighborMask.East);
                if (adjScreen != null && adjScreen.IsType(Cell.Type.Wall))
                {
                    adjScreen.RaiseType(Cell.Type.ShortWall);
                }

                adjScreen = door.GetNeighbor(NeighborMask.South);
                if (adjScreen != null && adjScreen.IsType(Cell.Type.Wall))
                {
                    adjScreen.RaiseType(Cell.Type.ShortWall);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Steps distance cells from cell in the mask's direction; North adds to Row and East adds to
    /// Col, so (5, 5) with NorthEast and distance 3 gives (8, 8). Off-grid results are null.
    /// </summary>
    public Cell GetNeighborAtDistance(Cell cell, NeighborMask mask, int distance) 
    {
        int cX = 0, cY = 0;
        MaskToOffset(mask, out cX, out cY);
        return GetCell(cell.Row + cY * distance, cell.Col + cX * distance);
    }

    /// <summary>
    /// Yields the cells at distances 1 to distance - 1, leaving out the end, so distance 3 yields
    /// two cells.
    /// </summary>
    public IEnumerable<Cell> GetNeighborsAlongDistance(Cell cell, NeighborMask mask, int distance)
    {
        for (int i = 1; i < distance; i++) yield return GetNeighborAtDistance(cell, mask, i);
    }

    /// <summary>
    /// Later checks overwrite earlier ones, so a mask holding both East and West bits gives dx =
    /// -1, South likewise wins over North, and None gives (0, 0).
    /// </summary>
    public void MaskToOffset(NeighborMask mask, out int dx, out int dy)
    {
        dx = 0;
        dy = 0;
        
        if ((mask & (NeighborMask.East | NeighborMask.NorthEast | NeighborMask.SouthEast)) != NeighborMask.None) dx = 1;
        if ((mask & (NeighborMask.West | NeighborMask.SouthWest | NeighborMask.NorthWest)) != NeighborMask.None) dx = -1;
        if ((mask & (NeighborMask.North | NeighborMask.NorthEast | NeighborMask.NorthWest)) != NeighborMask.None) dy = 1;
        if ((mask & (NeighborMask.South | NeighborMask.SouthEast | NeighborMask.SouthWest)) != NeighborMask.None) dy = -1;
    }

    /// <summary>
    /// Carves an unvisited cell into floor and puts it on the frontier; returns false for off-grid
    /// or already visited cells, so Visit adds a given cell at most once.
    /// </summary>
    private bool Visit(int row, int col)
    {
        Cell c = this.GetCell(row, col);
        if (c == null)
            return false;

        if (!this.visited.Contains(c))
        {
            c.RemoveType(Cell.Type.Wall);
            c.SetType(Cell.Type.Floor);

            this.frontier.Add(c);
            this.visited.Add(c);

            return true;
        }

        return false;
    }

    private bool CarvePathToNeighbors(Cell cell)
    {
        bool res = false;
        // FromRandom stores Row flipped from the array row, so this turns it back into an array
        // index before GetCell, which indexes the array directly.
        int row = this.Height - 1 - cell.Row;
        int col = cell.Col;

        // Visits the cell two steps away in each of the four directions and opens the wall cell
        // between; returns true if any of them was new, which keeps cell on the frontier.
        if (this.Visit(row + 2, col))
        {
            this.GetCell(row + 1, col).SetType(Cell.Type.Floor);
            res = true;
        }
        if (this.Visit(row, col + 2))
        {
            this.GetCell(row, col + 1).SetType(Cell.Type.Floor);
            res = true;
        }
        if (this.Visit(row - 2, col))
        {
            this.GetCell(row - 1, col).SetType(Cell.Type.Floor);
            res = true;
        }
        if (this.Visit(row, col - 2))
        {
            this.GetCell(row, col - 1).SetType(Cell.Type.Floor);
            res = true;
        }

        return res;
    }

    /// <summary>
    /// Builds a maze: fills the array with walls, then grows floor from a random start by
    /// repeatedly picking a random frontier cell, carving to every unvisited cell two steps away,
    /// and dropping cells that carve nothing.
    /// </summary>
    public void FromRandom(int width, int height)
    {
        this.grid = new Cell[height, width];

        for (int row = 0; row < height; row++)
        {
            for (int col = 0; col < width; col++)
            {
                // Turns from display coordinates to world coordinates
                int r = height - 1 - row;
                int c = col;

                // The array row and the stored Row are flipped here: with height 10, grid[0, 3]
                // gets Row 9, whereas FromData keeps them equal.
                grid[row, col] = new Cell(this, r, c);

                this.grid[row, col].SetType(Cell.Type.Wall);
            }
        }

        // Start the creation of a random dungeon
        Cell start = this.grid[UnityEngine.Random.Range(0, height), UnityEngine.Random.Range(0, width)];
        start.SetType(Cell.Type.Floor);

        this.frontier.Add(start);

        // Ends once every frontier cell has been dropped as a dead end; Visit adds each cell at
        // most once, so the loop terminates.
        while (this.frontier.Count > 0)
        {
            Cell c = this.frontier[UnityEngine.Random.Range(0, this.frontier.Count)];
            bool dead = !this.CarvePathToNeighbors(c);
            if (dead)
            {
                this.frontier.Remove(c);
            }
        }
    }
}
