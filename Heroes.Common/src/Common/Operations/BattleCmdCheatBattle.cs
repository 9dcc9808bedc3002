namespace Heroes.Common.Operations
{
    /// <summary>
    /// Cheat: kills every unit of the active player's enemy.
    /// </summary>
    public class BattleCmdCheatBattle : BattleCmdBase
    {
    }
}
