// Stand-in for Poly2Tri: P2T, the triangulation entry point, done by NetTopologySuite.
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using Sdks.Geometry;

namespace Poly2Tri
{
    public static class P2T
    {
        /// <summary>
        /// Fills polygon.Triangles with a constrained Delaunay triangulation of the outline minus
        /// its holes. Triangle corners are the polygon's own points (UserData kept).
        /// </summary>
        public static void Triangulate(Polygon polygon)
        {
            var pointsByCoordinate = new Dictionary<Coordinate, TriangulationPoint>();
            List<Coordinate> shell = ToCoordinates(polygon.Points, pointsByCoordinate);
            var holes = new List<IList<Coordinate>>();
            foreach (Polygon hole in polygon.Holes)
                holes.Add(ToCoordinates(hole.Points, pointsByCoordinate));

            polygon.Triangles.Clear();
            foreach (Coordinate[] t in NtsTriangulator.Triangulate(NtsTriangulator.CreatePolygon(shell, holes)))
            {
                polygon.Triangles.Add(new DelaunayTriangle(
                    Find(t[0], pointsByCoordinate), Find(t[1], pointsByCoordinate), Find(t[2], pointsByCoordinate)));
            }
        }

        private static List<Coordinate> ToCoordinates(List<PolygonPoint> points, Dictionary<Coordinate, TriangulationPoint> pointsByCoordinate)
        {
            var result = new List<Coordinate>(points.Count);
            foreach (PolygonPoint p in points)
            {
                var c = new Coordinate(p.X, p.Y);
                pointsByCoordinate[c] = p;
                result.Add(c);
            }
            return result;
        }

        private static TriangulationPoint Find(Coordinate c, Dictionary<Coordinate, TriangulationPoint> pointsByCoordinate)
        {
            TriangulationPoint point;
            if (!pointsByCoordinate.TryGetValue(c, out point))
            {
                // A corner that matches no input coordinate gets a new point with null UserData
                // here, whereas Poly2Tri builds its triangles only from the points it was given.
                point = new TriangulationPoint(c.X, c.Y);
                pointsByCoordinate[c] = point;
            }
            return point;
        }
    }
}
