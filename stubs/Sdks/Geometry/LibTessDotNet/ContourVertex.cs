// Stand-in for LibTessDotNet: ContourVertex, a vertex of a contour or of the result.
namespace LibTessDotNet
{
    public struct ContourVertex
    {
        public Vec3 Position;
    }
}
