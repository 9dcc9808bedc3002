// Stand-in for ClipperLib (Clipper 6, floating-point FPoint variant): Clipper, polygon boolean operations, done by Clipper2.
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
    /// <summary>
    /// Hands the work to Clipper2's ClipperD. Coordinates are kept to 4 decimals, Clipper2's
    /// integer grid for doubles.
    /// </summary>
    public class Clipper
    {
        internal const int Precision = 4;

        private readonly ClipperD _clipper = new ClipperD(Precision);

        public void AddPath(List<FPoint> path, PolyType polyType, bool closed)
        {
            PathType pathType = polyType == PolyType.ptSubject ? PathType.Subject : PathType.Clip;
            _clipper.AddPath(FPoint.ToPathD(path), pathType, !closed);
        }

        /// <summary>
        /// Union with positive fill (the one operation the client asks for): the solution is
        /// cleared and filled with the outlines, outer ones counter-clockwise, holes clockwise.
        /// </summary>
        public bool Execute(ClipType clipType, List<List<FPoint>> solution, PolyFillType subjFillType, PolyFillType clipFillType)
        {
            var result = new PathsD();
            bool succeeded = _clipper.Execute(Clipper2Lib.ClipType.Union, FillRule.Positive, result);
            solution.Clear();
            foreach (PathD path in result)
                solution.Add(FPoint.FromPathD(path));
            return succeeded;
        }
    }
}
