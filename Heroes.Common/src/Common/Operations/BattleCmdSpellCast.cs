using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// The active player casts Spell, one of its spell units, on DestCell of player DestPlayerId.
    /// </summary>
    public class BattleCmdSpellCast : BattleCmdBase
    {
        [JsonProperty]
        public Unit Spell { get; set; }

        [JsonProperty]
        public long DestPlayerId { get; set; }

        [JsonProperty]
        public int DestCell { get; set; }
    }
}
