// Stand-in for LibTessDotNet: Vec3, a vertex position.
namespace LibTessDotNet
{
    public struct Vec3
    {
        public float X;
        public float Y;
        public float Z;
    }
}
