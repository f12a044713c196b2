/*
 * Builds a flat floor mesh for a dungeon area from rectangles and decorates it with randomly
 * placed, randomly shaped splotch patches. The rectangles after the first are unioned with Clipper
 * in integer coordinates scaled by multiplier. When clip rects are given, the union is first cut
 * into bands and then has the clips subtracted. The first rectangle bounds splotch placement and
 * the optional edge band. Every polygon is appended to one list, converted back to world space at
 * its own height and triangulated into its own submesh. CreateFloorGameObject then assigns one
 * material per submesh, relying on the exact order in which GenerateBaseWithSplotches appended the
 * polygons, and the rng field must be set before any of it runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using ClipperLib;

public class FloorMaker : MonoBehaviour
{
    [SerializeField]
    public List<SplotchMaterial> splotchMaterials;

    /// <summary>
    /// type is matched against baseMaterial for the base polygons and copied into each returned
    /// Splotch, but splotches pick their entry by position in splotchMaterials, so list order
    /// matters.
    /// </summary>
    [Serializable]
    public class SplotchMaterial
    {
        public Splotch.Type type;
        public Material innerMaterial;
        public Material edgeMaterial;
    }

    /// <summary>
    /// Per-splotch bookkeeping: type is an index into splotchMaterials, and the index/length pairs
    /// give the range of polygons (and so submeshes) in the shared polygon list that belong to the
    /// splotch.
    /// </summary>
    private struct SplotchStruct
    {
        public DOP8 dop;
        public int type;
        /// <summary>
        /// indexIn/lengthIn cover the inner shape, drawn with innerMaterial; IndexOut/lengthOut
        /// cover the wider outer ring, drawn with edgeMaterial.
        /// </summary>
        public int indexIn, lengthIn;
        public int IndexOut, lengthOut;
    }
    private const float margin = 0.5f;
    /// <summary>
    /// Scale from world units to Clipper integer coordinates, giving 0.01 resolution: x = 1.237
    /// becomes 123 and comes back as 1.23. GetSplotchPosition also reuses it as its retry cap.
    /// </summary>
    private const int multiplier = 100;
    public Splotch.Type baseMaterial;

    /// <summary>
    /// Must be assigned before CreateFloorGameObject, which otherwise logs an error and returns
    /// null.
    /// </summary>
    public PseudoRandom rng;

    // Inner vertex parameters
    public float minRadius = 0.5f;
    /// <summary>
    /// Range for the inner radius of round splotches; maxRadius plus maxRadius2 is also the spacing
    /// margin used by IsValidSplotchPosition.
    /// </summary>
    public float maxRadius = 1.5f;

    // Outer vertex parameters
    public float maxRadius2 = 0.15f;
    /// <summary>
    /// Extra radius added on top of the inner radius for the outer ring; left at 0 unless set, so
    /// the ring can touch the inner shape.
    /// </summary>
    public float minRadius2;

    // Inner edge vertex parameters
    public float minWidth = 0.5f;
    public float maxWidth = 1.5f;

    // Outer edge vertex parameters
    public float maxWidth2 = 0.15f;
    /// <summary>
    /// Extra width added to the edge band's outer ring, mirroring minRadius2/maxRadius2.
    /// </summary>
    public float minWidth2;

    // Common parameter
    public int minVertices = 6;
    public int maxVertices = 10;
    public int minSplotches = 1;
    /// <summary>
    /// Upper bound is inclusive: GenerateSplotches asks rng.Next for maxSplotches + 1.
    /// </summary>
    public int maxSplotches = 3;

    /// <summary>
    /// Ensures the object has a MeshFilter and MeshRenderer, builds the mesh and sets one material
    /// per submesh. It returns a Splotch per generated splotch, including the edge band, whose dop
    /// stays default.
    /// </summary>
    public IList<Splotch> CreateFloorGameObject(GameObject go, Rect[] rects, bool createEdge, Rect[] clips = null)
    {
        if (rng == null)
        {
            Debug.LogError("FloorMaker does not have a proper rng");
            return null;
        }
        MeshFilter filter = go.GetComponent<MeshFilter>();
        if (filter == null)
        {
            filter = go.AddComponent<MeshFilter>();
        }
        MeshRenderer renderer = go.GetComponent<MeshRenderer>();
        if (renderer == null)
        {
            renderer = go.AddComponent<MeshRenderer>();
        }
        Mesh mesh;
        List<SplotchStruct> splotches;
        int numberBase = CreateMeshes(rects, clips, createEdge, out mesh, out splotches);
        filter.mesh = mesh;
        // One slot per submesh; the loops below must fill them in the same order
        // GenerateBaseWithSplotches appended polygons: base first, then for each splotch its outer
        // ring, then its inner shape.
        Material[] materials = new Material[filter.mesh.subMeshCount];
        for (int i = 0; i < numberBase; i++)
        {
            // Every base polygon uses the edge material of the entry whose type equals
            // baseMaterial.
            materials[i] = splotchMaterials.Find(s => s.type == baseMaterial).edgeMaterial;
        }
        // id is pre-incremented, so starting at numberBase - 1 makes the first splotch submesh
        // land at index numberBase.
        int id = numberBase - 1;
        List<Splotch> result = new List<Splotch>();
        for (int i = 0; i < splotches.Count; i++)
        {
            SplotchStruct ss = splotches[i];
            SplotchMaterial m = splotchMaterials[ss.type];
            // Outer ring before inner shape matches GenerateSplotches, which adds subjectOut's
            // polygons first; swapping these loops would swap the materials.
            for (int j = ss.IndexOut; j < ss.IndexOut + ss.lengthOut; j++)
            {
                materials[++id] = m.edgeMaterial;
            }
            for (int j = ss.indexIn; j < ss.indexIn + ss.lengthIn; j++)
            {
                materials[++id] = m.innerMaterial;
            }
            result.Add(new Splotch { dop = ss.dop, type = m.type });
        }
        renderer.materials = materials;
        // Shadows are turned off for the whole floor renderer.
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        return result;
    }

    /// <summary>
    /// Wraps the generated vertex data in a new Mesh with one submesh per polygon and passes
    /// through the number of base polygons.
    /// </summary>
    private int CreateMeshes(Rect[] rects, Rect[] clips, bool createEdge, out Mesh mesh, out List<SplotchStruct> splotches)
    {
        Vector3[] vertices;
        Vector2[] texcoords;
        List<int[]> triangles;
        int result = GenerateBaseWithSplotches(rects, clips, createEdge, out vertices, out texcoords, out triangles, out splotches);

        mesh = new Mesh();

        mesh.vertices = vertices;
        mesh.uv = texcoords;
        mesh.subMeshCount = triangles.Count;
        for (int i = 0; i < triangles.Count; i++)
        {
            mesh.SetTriangles(triangles[i], i);
        }
        mesh.RecalculateNormals();

        return result;
    }

    /// <summary>
    /// Builds every polygon in one list: base polygons at height -0.045, then the edge band and the
    /// random splotches slightly above them. It returns how many base polygons come first.
    /// </summary>
    private int GenerateBaseWithSplotches(Rect[] rects, Rect[] clips, bool createEdge, out Vector3[] vertices, out Vector2[] texcoords, out List<int[]> triangles, out List<SplotchStruct> splotches)
    {
        List<List<Vector3>> final = new List<List<Vector3>>();
        
        // RECTANGLE GENERATION
        List<List<IntPoint>> solution;
        // solution is the plain union of rects[1..]; splotches are always intersected with it,
        // even when clips cut holes in the base.
        GetBaseSubject(rects, out solution, margin, multiplier);
        List<List<IntPoint>> basePaths;
        if (clips != null)
        {
            // CLIP GENERATION
            List<List<IntPoint>> subject, clip;
            GetClippedBaseSubject(rects, clips, out subject, out clip, margin, multiplier);

            // With clips, the base is the banded union minus every clip rectangle, so the clipped
            // areas get no floor polygon.
            ClipToSolution(subject, clip, out basePaths, ClipType.ctDifference);
        }
        else
        {
            basePaths = solution;
        }
        int numberBase = basePaths.Count;
        // The base count is taken before splotches are appended, so indices below it are always
        // base polygons.
        AddPathsToPolys(basePaths, ref final, -0.045f, multiplier);
        
        // rects[0] is the area splotch centres and the edge band are drawn in.
        GenerateSplotches(ref final, rects[0], clips, solution, createEdge, out splotches);

        SolutionsToVertices(ref final, out vertices, out texcoords, out triangles, multiplier);
        return numberBase;
    }

    /// <summary>
    /// Rejects a position too close to any rect in invalid. The allowed squared distance is the
    /// rect's width² + height² plus (maxRadius + maxRadius2)². With defaults and a zero-size rect,
    /// that is 1.65² = 2.7225, so centres must be over 1.65 apart; a 2×1 clip needs 4 + 1 + 2.7225
    /// = 7.7225, about 2.78 from its centre.
    /// </summary>
    private bool IsValidSplotchPosition(Vector2 position, List<Rect> invalid)
    {
        for (int i = 0; i < invalid.Count; i++)
        {
            float minSquareDistance = invalid[i].width * invalid[i].width + invalid[i].height * invalid[i].height;
            float maxSquareDistance = (maxRadius + maxRadius2) * (maxRadius + maxRadius2);
            minSquareDistance += maxSquareDistance;
            if( Vector2.SqrMagnitude(invalid[i].center - position) < minSquareDistance)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Samples uniform points in rect until one passes IsValidSplotchPosition and records it as a
    /// zero-size rect in invalid, so later splotches keep their distance from it.
    /// </summary>
    private bool GetSplotchPosition(Rect rect, List<Rect> invalid, out Vector2 position, PseudoRandom rng = null)
    {
        rng = rng ?? PseudoRandom._instance;
        position = Vector2.zero;
        int i = 0;
        do
        {
            position.x = rng.NextFloat(rect.xMin, rect.xMax);
            position.y = rng.NextFloat(rect.yMin, rect.yMax);
            // With multiplier = 100, 101 rejected candidates are tried before the next sample
            // returns false and the caller skips that splotch.
            if (i++ > multiplier)
            {
                return false;
            }
        } while (!IsValidSplotchPosition(position, invalid));
        invalid.Add(new Rect(position, Vector2.zero));
        return true;
    }

    /// <summary>
    /// Appends the optional edge band and up to count round splotches to final, each as an outer
    /// ring then an inner shape, all intersected with clip so nothing leaves the union of the
    /// rooms.
    /// </summary>
    private void GenerateSplotches(ref List<List<Vector3>> final, Rect rect, Rect[] clips, List<List<IntPoint>> clip, bool createEdge, out List<SplotchStruct> splotches)
    {
        // Generate splotches
        int count = rng.Next(minSplotches, maxSplotches + 1);
        // Capacity has one extra slot for the edge splotch.
        splotches = new List<SplotchStruct>(count + 1);
        List<Vector3> splotchVertices = new List<Vector3>();
        List<Rect> invalid = new List<Rect>();
        if(clips != null)
        {
            // Clip rects start out invalid, so splotch centres keep clear of them by their
            // diagonal plus the largest splotch radius.
            invalid.AddRange(clips);
        }

        // GENERATE EDGE SPLOTCH
        if (createEdge)
        {
            SplotchStruct ss = new SplotchStruct();
            // The edge band always uses the last entry of splotchMaterials.
            ss.type = splotchMaterials.Count - 1;
            List<IntPoint> subjectIn, subjectOut;
            GetEdgeSplotchSubject(rect, clips, out subjectIn, out subjectOut, multiplier);
            // Heights rise with the type index inside the band from -0.045 to -0.005, with the
            // inner shape above its ring. With 4 materials and type 3, step = 0.25, so yOut =
            // -0.045 + 0.825 × 0.04 = -0.012 and yIn = -0.045 + 0.9 × 0.04 = -0.009.
            float step = 1f / splotchMaterials.Count;
            float thresold1 = ((ss.type + 0.3f) * step);
            float thresold2 = ((ss.type + 0.6f) * step);
            float realStep = (0.045f - 0.005f);
            float yIn = -0.045f + (thresold2 * realStep);
            float yOut = -0.045f + (thresold1 * realStep);

            List<List<IntPoint>> tmpPath = new List<List<IntPoint>>();
            List<List<IntPoint>> solution;
            tmpPath.Add(subjectOut);
            // Clipping can split one shape into several polygons or remove it, so the lengths come
            // from the solution count.
            ClipToSolution(tmpPath, clip, out solution, ClipType.ctIntersection);
            AddPathsToPolys(solution, ref final, yOut, multiplier);
            ss.lengthOut = solution.Count;
            // The new polygons are the last lengthOut entries of final, which gives their starting
            // index.
            ss.IndexOut = final.Count - ss.lengthOut;
            
            tmpPath = new List<List<IntPoint>>();
            tmpPath.Add(subjectIn);
            ClipToSolution(tmpPath, clip, out solution, ClipType.ctIntersection);
            AddPathsToPolys(solution, ref final, yIn, multiplier);
            ss.lengthIn = solution.Count;
            ss.indexIn = final.Count - ss.lengthIn;

            splotches.Add(ss);
        }

        SplotchStruct ssSplotch;
        Vector2 position;
        for (int i = 0; i < count; i++)
        {
            if (!GetSplotchPosition(rect, invalid, out position, rng))
            {
                continue;
            }
            ssSplotch = new SplotchStruct();
            // Random splotches take types from rng.Next(1, Count - 1), a range that begins after
            // the first entry.
            ssSplotch.type = rng.Next(1, splotchMaterials.Count - 1);
            List<IntPoint> subjectIn, subjectOut;
            GetSplotchSubjects(position, out subjectIn, out subjectOut, multiplier);

            float step = 1f / splotchMaterials.Count;
            float thresold1 =  ((ssSplotch.type + 0.3f) * step);
            float thresold2 = ((ssSplotch.type + 0.6f) * step);
            float realStep = (0.045f - 0.005f);
            float yIn = -0.045f + (thresold2 * realStep);
            float yOut = -0.045f + (thresold1 *realStep);

            List<List<IntPoint>> tmpPath = new List<List<IntPoint>>();
            List<List<IntPoint>> solution;
            tmpPath.Add(subjectOut);
            ClipToSolution(tmpPath, clip, out solution, ClipType.ctIntersection);
            AddPathsToPolys(solution, ref final, yOut, multiplier);
            ssSplotch.lengthOut = solution.Count;
            ssSplotch.IndexOut = final.Count - ssSplotch.lengthOut;
            
            tmpPath = new List<List<IntPoint>>();
            tmpPath.Add(subjectIn);
            ClipToSolution(tmpPath, clip, out solution, ClipType.ctIntersection);
            AddPathsToPolys(solution, ref final, yIn, multiplier);
            ssSplotch.lengthIn = solution.Count;
            ssSplotch.indexIn = final.Count - ssSplotch.lengthIn;

            // Reuses splotchVertices to flatten the clipped inner shape; its DOP8 is the splotch's
            // reported bounds.
            PathsToPoly(solution, ref splotchVertices, multiplier);
            ssSplotch.dop = DOP8.FromPoints(splotchVertices);
            splotches.Add(ssSplotch);
        }
    }

    /// <summary>
    /// Runs a single Clipper operation on closed paths with non-zero filling for both subject and
    /// clip; solution always starts as a new list.
    /// </summary>
    private static void ClipToSolution(List<List<IntPoint>> subject, List<List<IntPoint>> clip, out List<List<IntPoint>> solution, ClipType ct)
    {
        Clipper clipper = new Clipper();
        clipper.AddPaths(subject, PolyType.ptSubject, true);
        clipper.AddPaths(clip, PolyType.ptClip, true);
        solution = new List<List<IntPoint>>();
        clipper.Execute(ct, solution, PolyFillType.pftNonZero, PolyFillType.pftNonZero);
    }

    /// <summary>
    /// Flattens all polygons into one vertex array and triangulates each polygon on its own, giving
    /// one triangle list, and so one submesh, per polygon. UVs are the world x and z, so textures
    /// tile once per world unit.
    /// </summary>
    private static void SolutionsToVertices(ref List<List<Vector3>> solution, out Vector3[] vertices, out Vector2[] texcoords, out List<int[]> triangles, int multiplier)
    {
        int count = 0;
        foreach (List<Vector3> list in solution)
        {
            count += list.Count;
        }
        vertices = new Vector3[count];
        texcoords = new Vector2[count];
        triangles = new List<int[]>(solution.Count);
        {
            int vertexCount = 0;
            for (int i = 0; i < solution.Count; i++)
            {
                List<Vector3> path = solution[i];
                for (int j = 0; j < path.Count; j++)
                {
                    vertices[vertexCount + j] = path[j];
                    texcoords[vertexCount + j] = new Vector2(path[j].x, path[j].z);
                }
                Vector3[] vs = vertices.Skip(vertexCount).Take(path.Count).ToArray();
                {
                    // The Triangulator gets only this polygon's vertices plus its starting offset
                    // in the shared array.
                    Triangulator t = new Triangulator(vs, vertexCount);
                    triangles.Add(t.Triangulate());
                    vertexCount += path.Count;
                }
            }
        }
    }

    /// <summary>
    /// Reorders rects around the horizontal line y = p.y. Rects wholly below go to the front, rects
    /// wholly above go to the back, and rects crossing the line are cut in two, the lower part to
    /// the front and the upper part to the back. It returns the size of the front part. Example:
    /// one rect spanning y 0..4 with p.y = 1 becomes [0..1, 1..4] and returns 1. A rect whose yMax
    /// equals p.y is cut, leaving a zero-height piece.
    /// </summary>
    private static int SplitRects(ref List<Rect> rects, Vector2 p)
    {
        int result = 0;
        List<Rect> split = new List<Rect>(rects.Count);
        for (int i = 0; i < rects.Count; i++)
        {
            if (p.y > rects[i].yMax)
            {
                split.Insert(result++, rects[i]);
            }
            else if (p.y < rects[i].yMin)
            {
                split.Add(rects[i]);
            }
            else
            {
                Rect r1 = rects[i];
                r1.yMax = p.y;
                Rect r2 = rects[i];
                r2.yMin = p.y;
                split.Insert(result++, r1);
                split.Add(r2);
            }
        }
        rects = split;
        return result;
    }

    /// <summary>
    /// Builds the base subject for clipped floors. rects[1..] are cut at the centre y of each clip
    /// in turn, and the rects between consecutive cut lines are unioned into separate bands. The
    /// clip rects are also returned as Clipper paths to be subtracted. Because each later split
    /// keeps earlier front rects at the front, the index ranges stay contiguous when clip centres
    /// ascend in y; a range whose end is below its start yields no rects.
    /// </summary>
    private static void GetClippedBaseSubject(Rect[] rects, Rect[] clips, out List<List<IntPoint>> subject, out List<List<IntPoint>> clip, float margin, int multiplier)
    {
        int innerCount = clips.Length + 1;
        // Band boundaries: entry 0 is 0, entry i + 1 is the front count after splitting at clip i,
        // and the last entry is the total rect count.
        int[] innerCounts = new int[innerCount + 1];
        List<Rect> innerRects = new List<Rect>(rects.Length);
        for (int i = 1; i < rects.Length; i++)
        {
            innerRects.Add(rects[i]);
        }
        clip = new List<List<IntPoint>>(clips.Length);
        for (int i = 0; i < clips.Length; i++)
        {
            clip.Add(new List<IntPoint>() {
                    new IntPoint(clips[i].xMin * multiplier, clips[i].yMin * multiplier),
                    new IntPoint(clips[i].xMax * multiplier, clips[i].yMin * multiplier),
                    new IntPoint(clips[i].xMax * multiplier, clips[i].yMax * multiplier),
                    new IntPoint(clips[i].xMin * multiplier, clips[i].yMax * multiplier)
                });
            Vector2 p = ((Vector2)clips[i].min + (Vector2)clips[i].max) * 0.5f;
            // Each call re-splits the whole list, so the count includes everything below this
            // clip's centre, not only the new rects.
            innerCounts[i + 1] = SplitRects(ref innerRects, p);
        }
        innerCounts[0] = 0;
        innerCounts[innerCounts.Length - 1] = innerRects.Count;

        List<List<IntPoint>>[] rectPaths = new List<List<IntPoint>>[innerCount];
        for (int i = 0; i < innerCount; i++)
        {
            rectPaths[i] = new List<List<IntPoint>>();
            for (int j = innerCounts[i]; j < innerCounts[i + 1]; j++)
            {
                Vector2 a, b;
                a = innerRects[j].min;
                b = innerRects[j].max;
                rectPaths[i].Add(new List<IntPoint>()
                    {
                        new IntPoint(a.x * multiplier, a.y * multiplier),
                        new IntPoint(a.x * multiplier, b.y * multiplier),
                        new IntPoint(b.x * multiplier, b.y * multiplier),
                        new IntPoint(b.x * multiplier, a.y * multiplier)
                    });
            }
        }
        subject = new List<List<IntPoint>>();
        {
            List<List<IntPoint>> union = new List<List<IntPoint>>();
            for (int i = 0; i < rectPaths.Length; i++)
            {
                Clipper clipper = new Clipper();
                clipper.AddPaths(rectPaths[i], PolyType.ptSubject, true);
                // Each band is unioned by itself and added to subject, so bands stay separate
                // polygons along the cut lines.
                clipper.Execute(ClipType.ctUnion, union, PolyFillType.pftNonZero, PolyFillType.pftNonZero);
                subject.AddRange(union);
            }
        }
    }

    /// <summary>
    /// Converts rects[1..] to integer squares and unions them into the floor outline; rects[0] is
    /// left out.
    /// </summary>
    private static void GetBaseSubject(Rect[] rects, out List<List<IntPoint>> solution, float margin, int multiplier)
    {
        List<List<IntPoint>> subject = new List<List<IntPoint>>(rects.Length - 1);
        for (int i = 1; i < rects.Length; i++)
        {
            Vector2 a, b;
            a = new Vector2(rects[i].xMin , rects[i].yMin);
            b = new Vector2(rects[i].xMax , rects[i].yMax);
            subject.Add(new List<IntPoint>()
                    {
                        new IntPoint(a.x * multiplier, a.y * multiplier),
                        new IntPoint(a.x * multiplier, b.y * multiplier),
                        new IntPoint(b.x * multiplier, b.y * multiplier),
                        new IntPoint(b.x * multiplier, a.y * multiplier)
                    });

        }
        solution = new List<List<IntPoint>>();
        Clipper clipper = new Clipper();
        clipper.AddPaths(subject, PolyType.ptSubject, true);
        clipper.Execute(ClipType.ctUnion, solution, PolyFillType.pftNonZero, PolyFillType.pftNonZero);
    }

    /// <summary>
    /// Builds an L-shaped band along the bottom and right sides of rect. It starts from the
    /// top-right, bottom-right and bottom-left corners, then adds jittered points along the bottom
    /// edge, then up the right edge. The inner and outer paths share the same x or y per point, and
    /// the outer is wider by a second random width.
    /// </summary>
    private void GetEdgeSplotchSubject(Rect rect, Rect[] clips, out List<IntPoint> subjectIn, out List<IntPoint> subjectOut, int multiplier)
    {
        int countIn = rng.Next(minVertices, maxVertices + 1);
        subjectIn = new List<IntPoint>(2 * countIn + 3);
        subjectOut = new List<IntPoint>(2 * countIn + 3);

        // Adding the rectangle as starting vertices
        subjectIn.Add(new IntPoint(rect.xMax * multiplier, rect.yMax * multiplier));
        subjectIn.Add(new IntPoint(rect.xMax * multiplier, rect.yMin * multiplier));
        subjectIn.Add(new IntPoint(rect.xMin * multiplier, rect.yMin * multiplier));
        subjectOut.Add(new IntPoint(rect.xMax * multiplier, rect.yMax * multiplier));
        subjectOut.Add(new IntPoint(rect.xMax * multiplier, rect.yMin * multiplier));
        subjectOut.Add(new IntPoint(rect.xMin * multiplier, rect.yMin * multiplier));

        // The band may not reach above the lowest clip bottom or left of the rightmost clip's
        // right side.
        float yMax = rect.yMax;
        float xMin = rect.xMin;
        for(int i = 0; clips != null && i < clips.Length; i++)
        {
            yMax = Mathf.Min(yMax, clips[i].yMin);
            xMin = Mathf.Max(xMin, clips[i].xMax);
        }
        // Jitter in world units, scaled to the point count: 6 points give ±0.2 around positions
        // spaced by a fifth of the side.
        float tolerance = 1f / (countIn - 1);
        for (int i = 0; i < countIn; i++)
        {
            float theta = (float)i / (countIn - 1);
            float up = rect.xMax - rect.xMin;
            float x1 = rect.xMin + theta * up + rng.NextFloat(-tolerance, tolerance);
            x1 = Mathf.Clamp(x1, rect.xMin, rect.xMax);

            // Band depth above the bottom edge, capped by yMax so it stays below the clips.
            float radius = rect.yMin + rng.NextFloat(minWidth, maxWidth);
            radius = Mathf.Min(radius, yMax);
            subjectIn.Add(new IntPoint(x1 * multiplier, radius * multiplier));

            radius += rng.NextFloat(minWidth2, maxWidth2);
            radius = Mathf.Min(radius, yMax);
            subjectOut.Add(new IntPoint(x1 * multiplier, radius * multiplier));
        }

        for (int i = 0; i < countIn; i++)
        {
            float theta = (float)i / (countIn - 1);
            float up = rect.yMax - rect.yMin;
            float y1 = rect.yMin + theta * up + rng.NextFloat(-tolerance, tolerance);
            y1 = Mathf.Clamp(y1, rect.yMin, rect.yMax);

            // Along the right side the depth is measured inward from xMax and held at or right of
            // xMin.
            float radius = rect.xMax - rng.NextFloat(minWidth, maxWidth);
            radius = Mathf.Max(radius, xMin);
            subjectIn.Add(new IntPoint(radius * multiplier, y1 * multiplier));

            radius -= rng.NextFloat(minWidth2, maxWidth2);
            radius = Mathf.Max(radius, xMin);
            subjectOut.Add(new IntPoint(radius * multiplier, y1 * multiplier));
        }
    }

    /// <summary>
    /// Makes a star-like polygon of countIn points around center: evenly spaced angles with jitter
    /// and a random radius. A matching outer point is placed on the same ray, further out.
    /// </summary>
    private void GetSplotchSubjects(Vector2 center, out List<IntPoint> subjectIn, out List<IntPoint> subjectOut, int multiplier)
    {
        int countIn = rng.Next(minVertices, maxVertices + 1);
        subjectIn = new List<IntPoint>(countIn);
        subjectOut = new List<IntPoint>(countIn);

        float fullAngle = Mathf.PI * 2;
        float maxHalfAngleOffset = fullAngle / (2 * countIn);
        // Jitter stays below 90% of half a sector, so neighbouring vertices cannot swap order.
        // With 8 points: 45° sectors, at most ±20.25°, leaving at least 4.5° between them.
        maxHalfAngleOffset *= 0.9f;
        for (int j = 0; j < countIn; j++)
        {
            float theta = (float)j / (float)countIn;
            float angle = theta * fullAngle;
            angle += rng.NextFloat(-maxHalfAngleOffset, maxHalfAngleOffset);

            float radius = rng.NextFloat(minRadius, maxRadius);

            float x = center.x + radius * Mathf.Cos(angle);
            float y = center.y + radius * Mathf.Sin(angle);
            subjectIn.Add(new IntPoint(x * multiplier, y * multiplier));

            // The outer point uses the same angle and a radius that is at least as large, so with
            // the default minRadius2 of 0 the ring grows outward and never inward.
            radius += rng.NextFloat(minRadius2, maxRadius2);
            x = center.x + radius * Mathf.Cos(angle);
            y = center.y + radius * Mathf.Sin(angle);
            subjectOut.Add(new IntPoint(x * multiplier, y * multiplier));
        }
    }

    /// <summary>
    /// Divides Clipper coordinates by multiplier and lays each path flat at height y, mapping
    /// Clipper Y to world Z. Each path becomes its own polygon in polys.
    /// </summary>
    private static void AddPathsToPolys(List<List<IntPoint>> paths, ref List<List<Vector3>> polys, float y, int multiplier)
    {
        float f = 1f / multiplier;
        if (polys == null)
        {
            polys = new List<List<Vector3>>();
        }
        for (int i = 0; i < paths.Count; i++)
        {
            List<Vector3> v = new List<Vector3>();
            for (int j = 0; j < paths[i].Count; j++)
            {
                IntPoint p = paths[i][j];
                v.Add(new Vector3(p.X * f, y, p.Y * f));
            }
            polys.Add(v);
        }
    }

    /// <summary>
    /// Clears v and fills it with the points of every path at height 0; the paths are concatenated
    /// rather than kept separate.
    /// </summary>
    private static void PathsToPoly(List<List<IntPoint>> paths, ref List<Vector3> v, int multiplier)
    {
        float f = 1f / multiplier;
        if (v == null)
        {
            v = new List<Vector3>();
        }
        v.Clear();
        for (int i = 0; i < paths.Count; i++)
        {
            for (int j = 0; j < paths[i].Count; j++)
            {
                IntPoint p = paths[i][j];
                v.Add(new Vector3(p.X * f, 0, p.Y * f));
            }
        }
    }
}
