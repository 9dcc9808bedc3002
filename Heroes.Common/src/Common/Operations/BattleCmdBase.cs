namespace Heroes.Common.Operations
{
    /// <summary>
    /// Base of every battle command. All commands go over the protocol under this one code, both
    /// as requests and as events, and are told apart by the BSON type name; so the battle logic
    /// subscribes to BattleCmdBase once and receives every command.
    /// </summary>
    public class BattleCmdBase : IOperation
    {
        public int Code { get { return 30; } }
    }
}
