/// <summary>
/// One row of a StatsPanel: the stat's name (its text id is "stat_" + Name), icon, value, the
/// change an upgrade brings and the hero's share of it.
/// </summary>
public class StatsPanelItem
{
    public string Name;
    public string Icon;
    public object Value;
    public object Difference;
    public object HeroGainValue;
    public bool WithSign;
    public bool ForceHideDifference;
}
