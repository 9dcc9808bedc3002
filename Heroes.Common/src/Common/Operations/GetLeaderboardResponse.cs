/*
 * One leaderboard page: records of player id and score, plus the caller's own score and place.
 */
using System.Collections.Generic;
using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class LeaderboardRecord
    {
        [JsonProperty]
        public long PlayerId { get; set; }
        [JsonProperty]
        public long Score { get; set; }
    }

    public class GetLeaderboardResponse
    {
        [JsonProperty]
        public List<LeaderboardRecord> Data { get; set; }

        [JsonProperty]
        public long MyScore { get; set; }
        [JsonProperty]
        public int MyPlace { get; set; }
    }
}
