// Stand-in for Angus Johnson's Clipper 6 (ClipperLib, not here): the calls FloorMaker makes, carried out by the Clipper2 package.
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
    public enum ClipType { ctIntersection, ctUnion, ctDifference, ctXor }

    public enum PolyType { ptSubject, ptClip }

    public enum PolyFillType { pftEvenOdd, pftNonZero, pftPositive, pftNegative }

    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(double x, double y)
        {
            X = (long)x;
            Y = (long)y;
        }

        public static bool operator ==(IntPoint a, IntPoint b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(IntPoint a, IntPoint b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is IntPoint p && p == this; }
        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() << 7); }
    }

    public class Clipper
    {
        private readonly Clipper64 clipper = new Clipper64 { PreserveCollinear = false };

        public bool AddPaths(List<List<IntPoint>> ppg, PolyType polyType, bool closed)
        {
            var paths = new Paths64(ppg.Count);
            foreach (List<IntPoint> path in ppg)
            {
                var p = new Path64(path.Count);
                foreach (IntPoint pt in path)
                    p.Add(new Point64(pt.X, pt.Y));
                paths.Add(p);
            }
            // Clip paths go in as closed whatever closed says; Clipper 6 throws on an open clip
            // path, and on any open path at this list form of Execute.
            if (polyType == PolyType.ptClip)
                clipper.AddClip(paths);
            else if (closed)
                clipper.AddSubject(paths);
            else
                clipper.AddOpenSubject(paths);
            // True for any non-empty list, even one of degenerate paths that Clipper 6 would not
            // add.
            return paths.Count > 0;
        }

        // Clipper2 takes one fill rule for both subject and clip: the subject's is used.
        public bool Execute(ClipType clipType, List<List<IntPoint>> solution, PolyFillType subjFillType, PolyFillType clipFillType)
        {
            solution.Clear();
            var result = new Paths64();
            if (!clipper.Execute(ToClipper2(clipType), (FillRule)(int)subjFillType, result))
                return false;
            foreach (Path64 path in result)
            {
                var p = new List<IntPoint>(path.Count);
                foreach (Point64 pt in path)
                    p.Add(new IntPoint { X = pt.X, Y = pt.Y });
                solution.Add(p);
            }
            return true;
        }

        private static Clipper2Lib.ClipType ToClipper2(ClipType clipType)
        {
            switch (clipType)
            {
                case ClipType.ctIntersection: return Clipper2Lib.ClipType.Intersection;
                case ClipType.ctUnion: return Clipper2Lib.ClipType.Union;
                case ClipType.ctDifference: return Clipper2Lib.ClipType.Difference;
                default: return Clipper2Lib.ClipType.Xor;
            }
        }
    }
}
