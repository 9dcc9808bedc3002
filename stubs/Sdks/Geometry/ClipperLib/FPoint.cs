// Stand-in for ClipperLib (Clipper 6, floating-point FPoint variant): FPoint, a point with double coordinates.
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
    public struct FPoint
    {
        public double X;
        public double Y;

        public FPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        internal static PathD ToPathD(List<FPoint> path)
        {
            var result = new PathD(path.Count);
            foreach (FPoint p in path)
                result.Add(new PointD(p.X, p.Y));
            return result;
        }

        internal static List<FPoint> FromPathD(PathD path)
        {
            var result = new List<FPoint>(path.Count);
            foreach (PointD p in path)
                result.Add(new FPoint(p.x, p.y));
            return result;
        }
    }
}
