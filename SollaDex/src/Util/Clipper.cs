/*
 * Keeps a Clipper 6 style API on top of Clipper2. Paths of IntPoint are copied into Paths64, the
 * Clipper2 objects perform the union or the offset, and the results are copied back into the
 * caller's list.
 */
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace SollaDex.Util
{
    // The Clipper 6 names this code is written against, carried out by Clipper2 (enum values equal Clipper2's; only subjects are added).
    public enum PolyType { ptSubject }
    public enum ClipType { ctUnion = 2 }
    public enum PolyFillType { pftEvenOdd = 0 }
    public enum JoinType { jtMiter = 0 }
    public enum EndType { etClosedPolygon = 0 }

    public struct IntPoint
    {
        public long X;
        public long Y;
        /// <summary>
        /// Coordinates are truncated toward zero: 2.9 becomes 2 and -2.9 becomes -2.
        /// </summary>
        public IntPoint(double x, double y) { X = (long)x; Y = (long)y; }
    }

    public class PolyNode
    {
        internal List<PolyNode> m_Childs = new List<PolyNode>();
    }

    static class ClipperPaths
    {
        internal static Paths64 ToPaths64(List<List<IntPoint>> paths) => new Paths64(paths.Select(p => new Path64(p.Select(q => new Point64(q.X, q.Y)))));
        internal static void CopyTo(Paths64 paths, List<List<IntPoint>> solution)
        {
            // The caller's list is cleared and refilled rather than replaced, so existing
            // references see the result.
            solution.Clear();
            solution.AddRange(paths.Select(p => p.Select(q => new IntPoint(q.X, q.Y)).ToList()));
        }
    }

    public class Clipper
    {
        readonly Clipper64 clipper = new Clipper64();

        public Clipper(int InitOptions = 0) { }

        /// <summary>
        /// polyType is not consulted: closed paths become subjects, open ones open subjects, and
        /// the method returns true in every case.
        /// </summary>
        public bool AddPaths(List<List<IntPoint>> ppg, PolyType polyType, bool closed)
        {
            if (closed)
                clipper.AddSubject(ClipperPaths.ToPaths64(ppg));
            else
                clipper.AddOpenSubject(ClipperPaths.ToPaths64(ppg));
            return true;
        }

        public bool Execute(ClipType clipType, List<List<IntPoint>> solution, PolyFillType fillType)
        {
            var result = new Paths64();
            // Both enums are cast to Clipper2's by their numeric values.
            bool ok = clipper.Execute((Clipper2Lib.ClipType)clipType, (FillRule)fillType, result);
            ClipperPaths.CopyTo(result, solution);
            return ok;
        }
    }

    public class ClipperOffset
    {
        readonly Clipper2Lib.ClipperOffset offset;

        public ClipperOffset(double miterLimit = 2.0, double arcTolerance = 0.25)
        {
            offset = new Clipper2Lib.ClipperOffset(miterLimit, arcTolerance);
        }

        public void AddPaths(List<List<IntPoint>> paths, JoinType joinType, EndType endType)
        {
            offset.AddPaths(ClipperPaths.ToPaths64(paths), (Clipper2Lib.JoinType)joinType, (Clipper2Lib.EndType)endType);
        }

        public void Execute(ref List<List<IntPoint>> solution, double delta)
        {
            var result = new Paths64();
            // delta uses the same integer units as the points; positive values grow the shapes and
            // negative values shrink them.
            offset.Execute(delta, result);
            ClipperPaths.CopyTo(result, solution);
        }
    }
}
