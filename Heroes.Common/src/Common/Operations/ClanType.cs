namespace Heroes.Common.Operations
{
    /// <summary>
    /// Who may join a clan: anybody (Open), or those whose join request was accepted (Closed).
    /// </summary>
    public enum ClanType
    {
        Open = 0,
        Closed = 1
    }
}
