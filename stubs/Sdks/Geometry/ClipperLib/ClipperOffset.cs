// Stand-in for ClipperLib (Clipper 6, floating-point FPoint variant): ClipperOffset, polygon inflating and shrinking, done by Clipper2.
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
    /// <summary>
    /// Hands the work to Clipper2's Clipper.InflatePaths (round joins, closed polygons). As in
    /// Clipper 6, a positive delta grows outer outlines, a negative one shrinks them, and the arc
    /// tolerance is in coordinate units.
    /// </summary>
    public class ClipperOffset
    {
        private readonly double _miterLimit;
        private readonly double _arcTolerance;
        private readonly PathsD _paths = new PathsD();

        public ClipperOffset(double miterLimit, double arcTolerance)
        {
            _miterLimit = miterLimit;
            _arcTolerance = arcTolerance;
        }

        public void AddPath(List<FPoint> path, JoinType joinType, EndType endType)
        {
            _paths.Add(FPoint.ToPathD(path));
        }

        public void AddPaths(List<List<FPoint>> paths, JoinType joinType, EndType endType)
        {
            foreach (List<FPoint> path in paths)
                AddPath(path, joinType, endType);
        }

        public void Execute(ref List<List<FPoint>> solution, double delta)
        {
            if (solution == null)
                solution = new List<List<FPoint>>();
            solution.Clear();
            foreach (PathD path in Inflate(delta))
                solution.Add(FPoint.FromPathD(path));
        }

        public void Execute(ref PolyTree solution, double delta)
        {
            if (solution == null)
                solution = new PolyTree();

            // Clipper2 offsets to plain paths; a union sorts them into outlines and their holes.
            var tree = new PolyTreeD();
            var clipper = new ClipperD(Clipper.Precision);
            clipper.AddPaths(Inflate(delta), PathType.Subject, false);
            clipper.Execute(Clipper2Lib.ClipType.Union, FillRule.NonZero, tree);
            solution.Fill(tree);
        }

        private PathsD Inflate(double delta)
        {
            return Clipper2Lib.Clipper.InflatePaths(_paths, delta, Clipper2Lib.JoinType.Round,
                Clipper2Lib.EndType.Polygon, _miterLimit, Clipper.Precision, _arcTolerance);
        }
    }
}
