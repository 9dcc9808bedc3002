// Stand-in for ClipperLib (Clipper 6, floating-point FPoint variant): the enums the client names.
namespace ClipperLib
{
    public enum PolyType
    {
        ptSubject
    }

    public enum ClipType
    {
        ctUnion
    }

    public enum PolyFillType
    {
        pftPositive
    }

    public enum JoinType
    {
        jtRound
    }

    public enum EndType
    {
        etClosedPolygon
    }
}
