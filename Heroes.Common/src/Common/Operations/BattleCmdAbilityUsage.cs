using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// The active player's unit in SrcCell uses its skill number AbilityId (the index in the unit's
    /// skills) on DestCell of player DestPlayerId.
    /// </summary>
    public class BattleCmdAbilityUsage : BattleCmdBase
    {
        [JsonProperty]
        public int SrcCell { get; set; }

        [JsonProperty]
        public long DestPlayerId { get; set; }

        [JsonProperty]
        public int DestCell { get; set; }

        [JsonProperty]
        public int AbilityId { get; set; }
    }
}
