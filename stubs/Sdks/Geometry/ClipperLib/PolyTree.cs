// Stand-in for ClipperLib (Clipper 6, floating-point FPoint variant): PolyTree, outlines nested with their holes.
using Clipper2Lib;

namespace ClipperLib
{
    public class PolyTree : PolyNode
    {
        // Number of outlines at every level, holes included.
        public int Total { get; private set; }

        public PolyNode GetFirst()
        {
            return Children.Count > 0 ? Children[0] : null;
        }

        internal void Fill(PolyTreeD tree)
        {
            Children.Clear();
            Total = 0;
            AddChildren(this, tree);
        }

        private void AddChildren(PolyNode node, PolyPathD path)
        {
            for (int i = 0; i < path.Count; i++)
            {
                var child = new PolyNode();
                child.Contour.AddRange(FPoint.FromPathD(path[i].Polygon));
                node.Children.Add(child);
                Total++;
                AddChildren(child, path[i]);
            }
        }
    }
}
