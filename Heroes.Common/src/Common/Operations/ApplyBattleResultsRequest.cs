namespace Heroes.Common.Operations
{
    /// <summary>
    /// The client has applied the results of its finished battle to its profile; the server applies
    /// them to its copy.
    /// </summary>
    public class ApplyBattleResultsRequest : IOperation
    {
        public int Code { get { return 34; } }
    }
}
