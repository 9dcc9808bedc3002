using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// The move the server chose for the active side's weapons (they fire at the start of a turn
    /// and after a spell), sent so that clients make the same move. Cmd is null when the weapons
    /// do nothing.
    /// </summary>
    public class BattleCmdServerSideCmd : BattleCmdBase
    {
        [JsonProperty]
        public BattleCmdBase Cmd { get; set; }
    }
}
