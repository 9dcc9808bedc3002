namespace Heroes.Common.Operations
{
    /// <summary>
    /// Asks the server to make the sender's next move with its AI (VIP players only).
    /// </summary>
    public class BattleCmdMakeAutoMove : BattleCmdBase
    {
    }
}
