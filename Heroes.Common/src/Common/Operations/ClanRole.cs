namespace Heroes.Common.Operations
{
    /// <summary>
    /// Rank of a clan member. The values rise with the rank (CommonBalance compares them), and a
    /// member's role always lies strictly between None and Total.
    /// </summary>
    public enum ClanRole
    {
        None = 0,
        Member = 1,
        Coleader = 2,
        Leader = 3,
        Total = 4
    }
}
