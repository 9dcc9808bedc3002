// Stand-in for Poly2Tri: PolygonPoint, a vertex of a polygon's outline.
namespace Poly2Tri
{
    public class PolygonPoint : TriangulationPoint
    {
        public PolygonPoint(double x, double y)
            : base(x, y)
        {
        }
    }
}
