// Stand-in for Poly2Tri: TriangulationPoint, a vertex of the triangulation.
namespace Poly2Tri
{
    public class TriangulationPoint
    {
        public TriangulationPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public float Xf => (float)X;

        public float Yf => (float)Y;

        public object UserData { get; set; }
    }
}
