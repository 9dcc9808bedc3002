// Stand-in for Poly2Tri: Polygon, an outline with holes and, once triangulated, its triangles.
using System.Collections.Generic;

namespace Poly2Tri
{
    public class Polygon
    {
        public Polygon(IList<PolygonPoint> points)
        {
            Points = new List<PolygonPoint>(points);
        }

        public IList<DelaunayTriangle> Triangles { get; } = new List<DelaunayTriangle>();

        internal List<PolygonPoint> Points { get; private set; }

        internal List<Polygon> Holes { get; } = new List<Polygon>();

        public void AddHole(Polygon hole)
        {
            Holes.Add(hole);
        }
    }
}
