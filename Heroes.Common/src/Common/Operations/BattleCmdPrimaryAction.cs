using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// The active player's unit in SrcCell attacks the unit in DestCell of player DestPlayerId.
    /// </summary>
    public class BattleCmdPrimaryAction : BattleCmdBase
    {
        [JsonProperty]
        public int SrcCell { get; set; }

        [JsonProperty]
        public long DestPlayerId { get; set; }

        [JsonProperty]
        public int DestCell { get; set; }
    }
}
