/*
 * Integer and floating-point geometry helpers plus seeded distributions. Recti keeps xMax and yMax
 * exclusive, and IsInside and intersection both follow that rule. ConvexPolygonCollider must run
 * FromMesh before HitLocal: FromMesh picks the flattest axis as the plane normal, projects the
 * vertices onto the other two axes and keeps their convex hull, and HitLocal tests ray crossings
 * against that hull. The two bucket methods draw only from the PseudoRandom they are given, and
 * DistributeToBuckets gets its bucket sizes from DistributeIntToBuckets; Gaussian draws from
 * UnityEngine.Random instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DataStore2;

// Directions on the grid: North is row + 1, East is column + 1.
[Flags]
public enum NeighborMask {
    None = 0,
    North = 1 << 0,
    East = 1 << 1,
    South = 1 << 2,
    West = 1 << 3,
    NorthEast = 1 << 4,
    SouthEast = 1 << 5,
    SouthWest = 1 << 6,
    NorthWest = 1 << 7,
    Self = 1 << 8,

    /// <summary>
    /// Self is in none of the combined masks, so All is the eight surrounding directions.
    /// </summary>
    Main = North | East | South | West,
    Diagonal = NorthEast | SouthEast | SouthWest | NorthWest,
    All = Main | Diagonal
}

public enum InstanceType {
    Mini,
    DecoRoom,
    TrapRoom
}

// Integer rectangle; xMax and yMax are exclusive (width = xMax - xMin).
public class Recti {
    public int xMin;
    public int xMax;
    public int yMin;
    public int yMax;

    /// <summary>
    /// Arguments go min then max per axis, so Recti(2, 5, 0, 3) spans columns 2, 3 and 4.
    /// </summary>
    public Recti(int xMin, int xMax, int yMin, int yMax) {
        this.xMin = xMin;
        this.xMax = xMax;
        this.yMin = yMin;
        this.yMax = yMax;
    }

    public Recti(Recti other) : this(other.xMin, other.xMax, other.yMin, other.yMax) {
    }

    public int width { get { return xMax - xMin; } }
    public int height { get { return yMax - yMin; } }

    public bool IsInside(int x, int y) {
        return x >= xMin && x < xMax && y >= yMin && y < yMax;
    }

    /// <summary>
    /// A negative margin shrinks the rectangle.
    /// </summary>
    public void expand(int margin) {
        xMin -= margin;
        xMax += margin;
        yMin -= margin;
        yMax += margin;
    }

    /// <summary>
    /// Becomes the bounding box of both rectangles.
    /// </summary>
    public void expand(Recti other) {
        xMin = Math.Min(xMin, other.xMin);
        xMax = Math.Max(xMax, other.xMax);
        yMin = Math.Min(yMin, other.yMin);
        yMax = Math.Max(yMax, other.yMax);
    }

    // The overlap of a (grown by margin) and b, or null when they do not overlap.
    public static Recti intersection(Recti a, Recti b, int margin) {
        int x0 = Math.Max(a.xMin - margin, b.xMin);
        int x1 = Math.Min(a.xMax + margin, b.xMax);
        int y0 = Math.Max(a.yMin - margin, b.yMin);
        int y1 = Math.Min(a.yMax + margin, b.yMax);
        // Touching edges count as no overlap: a = (0..4, 0..4) and b = (5..8, 0..2) give null with
        // margin 1, and x 5..6, y 0..2 with margin 2.
        if (x0 >= x1 || y0 >= y1) {
            return null;
        }
        return new Recti(x0, x1, y0, y1);
    }

    public override string ToString() {
        return string.Format("Recti(x {0}..{1}, y {2}..{3})", xMin, xMax, yMin, yMax);
    }
}

public static class MathUtils {
    public struct Pointi {
        public int x;
        public int y;

        public Pointi(int x, int y) {
            this.x = x;
            this.y = y;
        }

        public static Pointi operator -(Pointi a, Pointi b) {
            return new Pointi(a.x - b.x, a.y - b.y);
        }
    }

    /// <summary>
    /// No square root is taken: (0, 0) to (3, 4) gives 25.
    /// </summary>
    public static float DistSqr(Pointi a, Pointi b) {
        float dx = a.x - b.x;
        float dy = a.y - b.y;
        return dx * dx + dy * dy;
    }
}

public struct DSData {
    public IDungeonData ddata;
    public IHeroData hdata;
}

public class RoomCoord<T1, T2> {
    public T1 coord;
    public T2 room;

    public RoomCoord(T1 coord, T2 room) {
        this.coord = coord;
        this.room = room;
    }
}

// Discrete oriented polytope with 8 sides on the floor plane (x, z): bounds along x, z, x + z and x - z.
public class DOP8 {
    private float minX, maxX, minZ, maxZ, minSum, maxSum, minDiff, maxDiff;

    /// <summary>
    /// Returns null for a null or empty list; the y of each point is ignored.
    /// </summary>
    public static DOP8 FromPoints(List<Vector3> points) {
        if (points == null || points.Count == 0) {
            return null;
        }

        var dop = new DOP8();
        dop.minX = dop.minZ = dop.minSum = dop.minDiff = float.MaxValue;
        dop.maxX = dop.maxZ = dop.maxSum = dop.maxDiff = float.MinValue;
        foreach (var p in points) {
            dop.minX = Mathf.Min(dop.minX, p.x);
            dop.maxX = Mathf.Max(dop.maxX, p.x);
            dop.minZ = Mathf.Min(dop.minZ, p.z);
            dop.maxZ = Mathf.Max(dop.maxZ, p.z);
            dop.minSum = Mathf.Min(dop.minSum, p.x + p.z);
            dop.maxSum = Mathf.Max(dop.maxSum, p.x + p.z);
            dop.minDiff = Mathf.Min(dop.minDiff, p.x - p.z);
            dop.maxDiff = Mathf.Max(dop.maxDiff, p.x - p.z);
        }
        return dop;
    }

    /// <summary>
    /// Bounds are inclusive. For points (0,0,0), (2,0,0) and (0,0,2), the point (1.5, y, 1.5) lies
    /// inside the x-z box, but its sum 3 exceeds 2, so it is outside.
    /// </summary>
    public bool IsInside(Vector3 p) {
        float sum = p.x + p.z;
        float diff = p.x - p.z;
        return p.x >= minX && p.x <= maxX
            && p.z >= minZ && p.z <= maxZ
            && sum >= minSum && sum <= maxSum
            && diff >= minDiff && diff <= maxDiff;
    }
}

// Convex outline of a flat mesh (e.g. a billboard quad) in the plane of its vertices, hit by rays in local space.
public class ConvexPolygonCollider {
    private int normalAxis = 2;
    private float planeOffset;
    private Vector2[] hull = new Vector2[0];

    public void FromMesh(Mesh mesh) {
        Vector3[] vertices = mesh.vertices;
        // No vertices leaves an empty hull, so HitLocal misses.
        if (vertices.Length == 0) {
            hull = new Vector2[0];
            return;
        }

        Vector3 min = vertices[0];
        Vector3 max = vertices[0];
        foreach (var v in vertices) {
            min = Vector3.Min(min, v);
            max = Vector3.Max(max, v);
        }

        // The plane's normal is the axis along which the vertices spread least.
        Vector3 extent = max - min;
        // Ties favour x, then y; a flat quad in x-y has zero z extent and gets z as its normal.
        normalAxis = 2;
        if (extent.x <= extent.y && extent.x <= extent.z) {
            normalAxis = 0;
        } else if (extent.y <= extent.x && extent.y <= extent.z) {
            normalAxis = 1;
        }
        // The plane passes halfway through the box along the normal.
        planeOffset = 0.5f * (Axis(min, normalAxis) + Axis(max, normalAxis));

        var points = new List<Vector2>(vertices.Length);
        foreach (var v in vertices) {
            points.Add(Project(v));
        }
        hull = ConvexHull(points);
    }

    /// <summary>
    /// Works in local space; dir need not be unit length, since the distance is scaled by its
    /// magnitude.
    /// </summary>
    public bool HitLocal(Vector3 origin, Vector3 dir, out float distance) {
        distance = 0f;
        if (hull.Length < 3) {
            return false;
        }

        // A ray parallel to the plane misses.
        float d = Axis(dir, normalAxis);
        if (Mathf.Abs(d) < 1e-6f) {
            return false;
        }
        // t is the ray parameter at the plane; a negative t lies behind the origin.
        float t = (planeOffset - Axis(origin, normalAxis)) / d;
        if (t < 0f) {
            return false;
        }

        Vector2 p = Project(origin + dir * t);
        // The point is inside when it lies left of or on every counter-clockwise edge, measured in
        // the hull's own projected coordinates, whichever axis was dropped.
        for (int i = 0; i < hull.Length; i++) {
            Vector2 a = hull[i];
            Vector2 b = hull[(i + 1) % hull.Length];
            if (Cross(b - a, p - a) < 0f) {
                return false;
            }
        }

        // A dir of (0, 0, 2) hitting at t = 3 gives a distance of 6.
        distance = t * dir.magnitude;
        return true;
    }

    private static float Axis(Vector3 v, int axis) {
        return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
    }

    private Vector2 Project(Vector3 v) {
        switch (normalAxis) {
            case 0: return new Vector2(v.y, v.z);
            case 1: return new Vector2(v.x, v.z);
            default: return new Vector2(v.x, v.y);
        }
    }

    private static float Cross(Vector2 a, Vector2 b) {
        return a.x * b.y - a.y * b.x;
    }

    // Andrew's monotone chain; counter-clockwise, without collinear points.
    private static Vector2[] ConvexHull(List<Vector2> points) {
        // The first pass builds the lower hull left to right, and the second, reading backwards,
        // builds the upper hull.
        points.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
        var hull = new List<Vector2>(points.Count + 1);
        for (int pass = 0; pass < 2; pass++) {
            int start = hull.Count;
            for (int n = 0; n < points.Count; n++) {
                Vector2 p = points[pass == 0 ? n : points.Count - 1 - n];
                // Using <= 0 also pops collinear and duplicate points.
                while (hull.Count >= start + 2 && Cross(hull[hull.Count - 1] - hull[hull.Count - 2], p - hull[hull.Count - 2]) <= 0f) {
                    hull.RemoveAt(hull.Count - 1);
                }
                hull.Add(p);
            }
            // Each pass ends where the other begins, so its last point is removed. A unit square
            // yields (0,0), (1,0), (1,1), (0,1); a single point yields an empty hull.
            hull.RemoveAt(hull.Count - 1);
        }
        return hull.ToArray();
    }
}

public static class Sampling {
    // Splits total into buckets of min..max each (as far as they can hold it), unit by unit into random buckets.
    public static int[] DistributeIntToBuckets(int buckets, int min, int max, int total, PseudoRandom rng) {
        int[] result = new int[Math.Max(0, buckets)];
        if (result.Length == 0) {
            return result;
        }

        var open = new List<int>(result.Length);
        for (int i = 0; i < result.Length; i++) {
            // When min >= max no bucket is open, and all buckets hold min.
            result[i] = min;
            if (min < max) {
                open.Add(i);
            }
        }

        // If total is below min * buckets, remaining starts negative and the sum exceeds total.
        int remaining = total - min * result.Length;
        // With 3 buckets, min 1, max 3 and total 8, the buckets start at [1,1,1] and take 5 more
        // units, ending for instance at [3,3,2]. With total 12 all buckets reach 3 and the 3 units
        // left over are dropped.
        while (remaining > 0 && open.Count > 0) {
            int k = rng.Next(open.Count);
            int bucket = open[k];
            result[bucket]++;
            remaining--;
            if (result[bucket] >= max) {
                // Swap-remove: order within open does not matter.
                open[k] = open[open.Count - 1];
                open.RemoveAt(open.Count - 1);
            }
        }
        return result;
    }

    // Deals the items, shuffled, into buckets of min..max items; one enumerator per bucket.
    public static IEnumerable<IEnumerator<T>> DistributeToBuckets<T>(int buckets, int min, int max, IList<T> items, PseudoRandom rng) {
        // Shuffles a copy, so the caller's list keeps its order.
        var shuffled = new List<T>(items);
        for (int i = shuffled.Count - 1; i > 0; i--) {
            int j = rng.Next(i + 1);
            T tmp = shuffled[i];
            shuffled[i] = shuffled[j];
            shuffled[j] = tmp;
        }

        int[] counts = DistributeIntToBuckets(buckets, min, max, shuffled.Count, rng);
        var result = new List<IEnumerator<T>>(counts.Length);
        int index = 0;
        foreach (int count in counts) {
            // The counts can add up to more than the items when min * buckets does; later buckets
            // then get fewer items or none.
            int n = Math.Min(count, shuffled.Count - index);
            // Each bucket gets an enumerator over its own copied slice.
            result.Add(shuffled.GetRange(index, n).GetEnumerator());
            index += n;
        }
        return result;
    }

    // How many of each value (sorted ascending) make up total, taking the largest values first.
    // With count > 0 exactly count pieces are made (if total allows): each value is used as often as the
    // pieces still to come can be filled with the smallest value. With count 0 the number of pieces is free.
    public static int[] DistributeTopDown(int[] sortedValues, int count, int total) {
        int[] result = new int[sortedValues.Length];
        if (sortedValues.Length == 0) {
            return result;
        }

        int remaining = total;
        int smallest = sortedValues[0];
        int piecesLeft = count;
        for (int i = sortedValues.Length - 1; i >= 0; i--) {
            int value = sortedValues[i];
            if (value <= 0) {
                continue;
            }

            int n;
            if (count <= 0) {
                // Greedy: [1, 5, 10] with total 27 gives [2, 1, 2].
                n = remaining / value;
            } else if (piecesLeft <= 0) {
                break;
            } else if (i == 0 || value <= smallest) {
                n = Math.Min(piecesLeft, remaining / value);
            } else {
                // Reserves the smallest value for each piece still to come, since a larger piece
                // costs value - smallest more. For [1, 5, 10], count 3 and total 27: 10 gets
                // min(3, 24 / 9) = 2, then 5 gets min(1, 6 / 4) = 1, giving [0, 1, 2] with 2
                // unused.
                int spare = remaining - piecesLeft * smallest;
                n = spare <= 0 ? 0 : Math.Min(piecesLeft, spare / (value - smallest));
            }

            result[i] = n;
            remaining -= n * value;
            piecesLeft -= n;
        }
        return result;
    }

    // Normal distribution (Box-Muller).
    public static float Gaussian(float mean, float variance) {
        // Unity's float Range includes 1, so u1 can be 0; the loop redraws to keep the log finite.
        float u1 = 1f - UnityEngine.Random.Range(0f, 1f);
        while (u1 <= 0f) {
            u1 = 1f - UnityEngine.Random.Range(0f, 1f);
        }
        float u2 = UnityEngine.Random.Range(0f, 1f);
        // Only the cosine half is used.
        float standard = Mathf.Sqrt(-2f * (float)Math.Log(u1)) * Mathf.Cos(2f * Mathf.PI * u2);
        // The argument is variance, not deviation: Gaussian(10, 4) spreads with standard deviation
        // 2.
        return mean + Mathf.Sqrt(variance) * standard;
    }
}
