/// <summary>
/// Figures shared by the map code.
/// </summary>
public static class GlobalGameData
{
    /// <summary>
    /// Map units per unit of the zone polygons' coordinates: the polygons are kept in map units.
    /// </summary>
    public const double MapScaleToVector = 1.0;
}
