/*
 * Holds per-player battle settings, a player id and a size override, serialized by Json.NET.
 */
namespace Heroes.Common.Game.Battle.BattleType {
    using Newtonsoft.Json;

    public class BattleTypePlayerParams {
        [JsonProperty]
        public long PlayerId { get; set; }

        [JsonProperty]
        public int AvailableSupportUnitsSizeOverride { get; set; }
    }
}
