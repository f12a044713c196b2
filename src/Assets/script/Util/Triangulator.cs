/*
 * Splits a simple polygon, read in the x-z plane, into triangles by ear clipping and returns
 * vertex indices offset by the constructor's index. Triangulate orders vertices so the signed area
 * from Area is positive, then tests consecutive triples with Snip, which rejects reflex corners
 * and corners whose triangle holds another remaining vertex. Each ear is emitted and its middle
 * vertex removed until three remain.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Triangulator
{
    private IList<Vector3> m_points;
    private int m_index;

    public Triangulator(IList<Vector3> points, int index = 0)
    {
        m_points = points;
        m_index = index;
    }

    public int[] Triangulate()
    {
        var indices = new List<int>();

        int n = m_points.Count;
        if (n < 3)
            return indices.ToArray();

        int[] V = new int[n];
        // V holds the remaining vertices in working order; reversing it for zero or negative area
        // makes convex corners test positive in Snip.
        if (Area() > 0)
        {
            for (int v = 0; v < n; v++)
                V[v] = v;
        }
        else
        {
            for (int v = 0; v < n; v++)
                V[v] = (n - 1) - v;
        }

        int nv = n;
        int count = 2 * nv;
        int m = 0;
        for (int v = nv - 1; nv > 2;)
        {
            // After 2*nv failed triples, as with self-intersecting input, the triangles found so
            // far are returned without the winding change below.
            if ((count--) <= 0)
                return indices.ToArray();
                
            int u = v;
            if (nv <= u)
                u = 0;
            v = u + 1;
            if (nv <= v)
                v = 0;
            int w = v + 1;
            
            if (nv <= w)
                w = 0;
            
            if (Snip(u, v, w, nv, V))
            {
                int a, b, c, s, t;
                a = V[u];
                b = V[v];
                c = V[w];

                indices.Add(m_index + a);
                indices.Add(m_index + b);
                indices.Add(m_index + c);
                m++;
                // Drops the middle vertex by shifting later entries left and resets the budget; a
                // square yields two triangles, six indices.
                for (s = v, t = v + 1; t < nv; s++, t++)
                    V[s] = V[t];
                nv--;
                count = 2 * nv;
            }
        }

        // Change winding of the triangles
        indices.Reverse();

        return indices.ToArray();
    }

    private float Area()
    {
        int n = m_points.Count;
        float A = 0.0f;
        for (int p = n - 1, q = 0; q < n; p = q++)
        {
            Vector3 pval = m_points[p];
            Vector3 qval = m_points[q];
            A += pval.x * qval.z - qval.x * pval.z;
        }
        return A * 0.5f;
    }

    private bool Snip(int u, int v, int w, int n, int[] V)
    {
        int p;
        Vector3 A = m_points[V[u]];
        Vector3 B = m_points[V[v]];
        Vector3 C = m_points[V[w]];

        // A cross product below Mathf.Epsilon marks a reflex or collinear corner, which cannot be
        // an ear.
        if (Mathf.Epsilon > (((B.x - A.x) * (C.z - A.z)) - ((B.z - A.z) * (C.x - A.x))))
            return false;
        for (p = 0; p < n; p++)
        {
            if ((p == u) || (p == v) || (p == w)) continue;
            Vector3 P = m_points[V[p]];

            if (InsideTriangle(A, B, C, P))
                return false;
        }

        return true;
    }

    private bool InsideTriangle(Vector3 A, Vector3 B, Vector3 C, Vector3 P)
    {
        float ax, az, bx, bz, cx, cz, apx, apz, bpx, bpz, cpx, cpz;
        float cCROSSap, bCROSScp, aCROSSbp;

        ax = C.x - B.x; az = C.z - B.z;
        bx = A.x - C.x; bz = A.z - C.z;
        cx = B.x - A.x; cz = B.z - A.z;
        apx = P.x - A.x; apz = P.z - A.z;
        bpx = P.x - B.x; bpz = P.z - B.z;
        cpx = P.x - C.x; cpz = P.z - C.z;

        aCROSSbp = ax * bpz - az * bpx;
        cCROSSap = cx * apz - cz * apx;
        bCROSScp = bx * cpz - bz * cpx;

        // Non-strict tests count points on an edge as inside, so they also block the ear.
        return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
    }
}
