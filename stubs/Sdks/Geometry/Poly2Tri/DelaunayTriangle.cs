// Stand-in for Poly2Tri: DelaunayTriangle, one triangle of the result.
namespace Poly2Tri
{
    public class DelaunayTriangle
    {
        internal DelaunayTriangle(TriangulationPoint a, TriangulationPoint b, TriangulationPoint c)
        {
            Points = new FixedArray3<TriangulationPoint>(a, b, c);
        }

        // Counter-clockwise, as Poly2Tri gives them.
        public FixedArray3<TriangulationPoint> Points { get; private set; }
    }
}
