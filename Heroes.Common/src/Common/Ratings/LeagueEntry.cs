using Newtonsoft.Json;

namespace Heroes.Common.Ratings
{
    /// <summary>
    /// One player's row of a league table or of the top players.
    /// </summary>
    public class LeagueEntry
    {
        [JsonProperty]
        public long PlayerId { get; set; }
        [JsonProperty]
        public int Score { get; set; }
        [JsonProperty]
        public int TownhallLevel { get; set; }
        [JsonProperty]
        public int HeroLevel { get; set; }
        [JsonProperty]
        public int RaidWonCount { get; set; }
        [JsonProperty]
        public int DefenceWonCount { get; set; }
    }
}
