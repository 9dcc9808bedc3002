// Stand-in for LibTessDotNet: Tess, the tessellator; the winding rule is applied by Clipper2 and the triangulation by NetTopologySuite.
using System.Collections.Generic;
using Clipper2Lib;
using NetTopologySuite.Geometries;
using Sdks.Geometry;

namespace LibTessDotNet
{
    /// <summary>
    /// Works in the XY plane (Z of the result is 0). The contours are merged by the positive
    /// winding rule (a Clipper2 union with positive fill, 4 decimals), then each resulting region,
    /// holes included, is cut into counter-clockwise triangles.
    /// </summary>
    public class Tess
    {
        // Kept for the caller; the projection here is always onto the XY plane.
        public float SUnitX;
        public float SUnitY;

        private readonly PathsD _contours = new PathsD();

        public ContourVertex[] Vertices { get; private set; }

        public int VertexCount { get; private set; }

        public int[] Elements { get; private set; }

        public void AddContour(ContourVertex[] vertices, ContourOrientation forceOrientation)
        {
            var path = new PathD(vertices.Length);
            foreach (ContourVertex v in vertices)
                path.Add(new PointD(v.Position.X, v.Position.Y));

            // Counter-clockwise means a positive area in Clipper2's terms.
            if (Clipper2Lib.Clipper.Area(path) < 0)
                path.Reverse();
            _contours.Add(path);
        }

        /// <summary>
        /// Only positive winding and triangles (polySize 3) are asked for by the client.
        /// </summary>
        public void Tessellate(WindingRule windingRule, ElementType elementType, int polySize)
        {
            var tree = new PolyTreeD();
            var clipper = new ClipperD(4);
            clipper.AddPaths(_contours, PathType.Subject, false);
            clipper.Execute(ClipType.Union, FillRule.Positive, tree);

            var polygons = new List<NetTopologySuite.Geometries.Geometry>();
            CollectPolygons(tree, polygons);

            var vertices = new List<ContourVertex>();
            var elements = new List<int>();
            var indexByCoordinate = new Dictionary<Coordinate, int>();
            foreach (NetTopologySuite.Geometries.Geometry polygon in polygons)
            {
                foreach (Coordinate[] triangle in NtsTriangulator.Triangulate(polygon))
                {
                    foreach (Coordinate c in triangle)
                    {
                        int index;
                        if (!indexByCoordinate.TryGetValue(c, out index))
                        {
                            index = vertices.Count;
                            indexByCoordinate[c] = index;
                            var vertex = new ContourVertex();
                            vertex.Position.X = (float)c.X;
                            vertex.Position.Y = (float)c.Y;
                            vertices.Add(vertex);
                        }
                        elements.Add(index);
                    }
                }
            }

            Vertices = vertices.ToArray();
            VertexCount = Vertices.Length;
            Elements = elements.ToArray();
        }

        // Each outline becomes a polygon with its direct children as holes; outlines inside holes start again.
        private static void CollectPolygons(PolyPathD node, List<NetTopologySuite.Geometries.Geometry> polygons)
        {
            for (int i = 0; i < node.Count; i++)
            {
                PolyPathD outer = node[i];
                var holes = new List<IList<Coordinate>>();
                for (int j = 0; j < outer.Count; j++)
                {
                    holes.Add(ToCoordinates(outer[j].Polygon));
                    CollectPolygons(outer[j], polygons);
                }
                polygons.Add(NtsTriangulator.CreatePolygon(ToCoordinates(outer.Polygon), holes));
            }
        }

        private static List<Coordinate> ToCoordinates(PathD path)
        {
            var result = new List<Coordinate>(path.Count);
            foreach (PointD p in path)
                result.Add(new Coordinate(p.x, p.y));
            return result;
        }
    }
}
