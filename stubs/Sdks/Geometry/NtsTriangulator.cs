// Helper of the Poly2Tri and LibTessDotNet stand-ins: triangulates polygons with holes through NetTopologySuite.
using System.Collections.Generic;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate.Polygon;

namespace Sdks.Geometry
{
    internal static class NtsTriangulator
    {
        private static readonly GeometryFactory _factory = new GeometryFactory();

        /// <summary>
        /// Makes a polygon from an outline and its holes, each given open (the ring is closed here).
        /// </summary>
        public static Polygon CreatePolygon(IList<Coordinate> shell, IEnumerable<IList<Coordinate>> holes)
        {
            var holeRings = new List<LinearRing>();
            foreach (IList<Coordinate> hole in holes)
                holeRings.Add(CreateRing(hole));
            return _factory.CreatePolygon(CreateRing(shell), holeRings.ToArray());
        }

        /// <summary>
        /// Constrained Delaunay triangulation; uses only the input vertices. Each triangle comes
        /// back counter-clockwise.
        /// </summary>
        public static List<Coordinate[]> Triangulate(NetTopologySuite.Geometries.Geometry polygons)
        {
            var triangles = new List<Coordinate[]>();
            NetTopologySuite.Geometries.Geometry result = ConstrainedDelaunayTriangulator.Triangulate(polygons);
            for (int i = 0; i < result.NumGeometries; i++)
            {
                Coordinate[] ring = result.GetGeometryN(i).Coordinates;
                if (ring.Length < 4)
                    continue;
                Coordinate a = ring[0], b = ring[1], c = ring[2];
                if (Orientation.Index(a, b, c) == OrientationIndex.Clockwise)
                    triangles.Add(new[] { a, c, b });
                else
                    triangles.Add(new[] { a, b, c });
            }
            return triangles;
        }

        private static LinearRing CreateRing(IList<Coordinate> points)
        {
            var ring = new List<Coordinate>(points);
            if (ring.Count > 0 && !ring[0].Equals2D(ring[ring.Count - 1]))
                ring.Add(ring[0].Copy());
            return _factory.CreateLinearRing(ring.ToArray());
        }
    }
}
