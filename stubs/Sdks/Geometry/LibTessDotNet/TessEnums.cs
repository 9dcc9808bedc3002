// Stand-in for LibTessDotNet: the enums the client names.
namespace LibTessDotNet
{
    public enum ContourOrientation
    {
        CounterClockwise
    }

    public enum WindingRule
    {
        Positive
    }

    public enum ElementType
    {
        Polygons
    }
}
