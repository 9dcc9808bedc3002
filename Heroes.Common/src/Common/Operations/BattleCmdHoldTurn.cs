namespace Heroes.Common.Operations
{
    /// <summary>
    /// The active player skips the turn; its units get the hold-turn shield.
    /// </summary>
    public class BattleCmdHoldTurn : BattleCmdBase
    {
    }
}
