// Stand-in for ClipperLib (Clipper 6, floating-point FPoint variant): PolyNode, one outline of a PolyTree.
using System.Collections.Generic;

namespace ClipperLib
{
    public class PolyNode
    {
        public List<FPoint> Contour { get; } = new List<FPoint>();

        internal List<PolyNode> Children { get; } = new List<PolyNode>();
    }
}
